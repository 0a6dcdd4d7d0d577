/*
 * Draws an item tooltip with Unity's immediate-mode GUI through GuiUtil. DrawNearMouse turns the
 * cursor into GUI coordinates and calls DrawAt, which takes coloured rows from BuildLines, sizes a
 * box from their count, keeps it on screen, then paints frame and rows. BuildLines decides which
 * rows appear, in fixed order from name to sell price.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public static class ItemTooltip
{
    /// <summary>WoW-style item tooltip near the mouse cursor.</summary>
    public static void DrawNearMouse(ItemDef item)
    {
        if (item == null)
        {
            return;
        }

        var mouse = Mouse.current;
        Vector2 pos;
        // The Input System measures y upward from the screen bottom while GUI rectangles measure
        // it downward from the top, so y is flipped; the fallback Event.current.mousePosition is
        // already in GUI coordinates but Event.current is only set while Unity handles GUI events.
        if (mouse != null)
        {
            var m = mouse.position.ReadValue();
            pos = new Vector2(m.x, Screen.height - m.y);
        }
        else
        {
            pos = Event.current.mousePosition;
        }

        // Offset so it sits just below-right of cursor
        DrawAt(item, pos + new Vector2(18f, 12f));
    }

    public static void DrawAt(ItemDef item, Vector2 topLeft)
    {
        if (item == null)
        {
            return;
        }

        var lines = BuildLines(item);
        float w = 260f;
        float pad = 10f;
        float lineH = 16f;
        // Height grows with row count, for example eight rows give 10 * 2 + 8 * 16 + 4 = 152 px,
        // while the width stays 260.
        float h = pad * 2f + lines.Count * lineH + 4f;

        // Clamping keeps an 8 px gap to each screen edge, pulling the box left or up when the
        // cursor is near the right or bottom.
        float x = Mathf.Clamp(topLeft.x, 8f, Screen.width - w - 8f);
        float y = Mathf.Clamp(topLeft.y, 8f, Screen.height - h - 8f);
        var rect = new Rect(x, y, w, h);

        // Outer dark frame
        GuiUtil.DrawRect(rect, new Color(0.02f, 0.02f, 0.04f, 0.96f));
        // Quality-colored top edge, gold sides and bottom
        GuiUtil.DrawRect(new Rect(rect.x, rect.y, rect.width, 2f), ItemDef.QualityColor(item.quality));
        // Sides and bottom share one translucent gold; all borders are painted after the dark
        // background so they show on top of it.
        GuiUtil.DrawRect(new Rect(rect.x, rect.y, 2f, rect.height), new Color(0.45f, 0.38f, 0.2f, 0.7f));
        GuiUtil.DrawRect(new Rect(rect.xMax - 2f, rect.y, 2f, rect.height), new Color(0.45f, 0.38f, 0.2f, 0.7f));
        GuiUtil.DrawRect(new Rect(rect.x, rect.yMax - 2f, rect.width, 2f), new Color(0.45f, 0.38f, 0.2f, 0.7f));

        // Rows start one pad below the top and advance a fixed 16 px, matching the height formula
        // above.
        float yy = rect.y + pad;
        for (int i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            GuiUtil.LabelOutlined(new Rect(rect.x + pad, yy, w - pad * 2f, lineH), line.text, line.fontSize, TextAnchor.MiddleLeft, line.color, Color.black);
            yy += lineH;
        }
    }

    struct TipLine
    {
        public string text;
        public Color color;
        public int fontSize;
    }

    static List<TipLine> BuildLines(ItemDef item)
    {
        var lines = new List<TipLine>(12);

        void Line(string t, Color c, int size = 13) => lines.Add(new TipLine { text = t, color = c, fontSize = size });

        // A zero stat adds no row; any other value is printed after a plus sign in green.
        void BonusLine(string name, int v)
        {
            if (v == 0)
            {
                return;
            }

            Line($"+{v} {name}", new Color(0.12f, 1f, 0f));
        }

        // Name (quality color)
        Line(item.displayName, ItemDef.QualityColor(item.quality), 15);

        // Slot + weapon kind (white)
        string slotLine = ItemDef.SlotLabel(item.slot);
        // The weapon kind is printed by its enum name, four spaces after the slot label.
        if (item.weaponKind != WeaponKind.None)
        {
            slotLine += $"    {item.weaponKind}";
        }

        Line(slotLine, new Color(0.85f, 0.85f, 0.85f));

        // Weapon damage block (WoW style)
        if (item.weaponKind != WeaponKind.None || item.HasDamageRange)
        {
            // Swing times at or below 0.05 s count as no speed: the row shows a dash and the
            // damage-per-second row is left out, which also avoids dividing by zero.
            float speed = item.swingSeconds > 0.05f ? item.swingSeconds : 0f;
            string speedStr = speed > 0.05f ? $"{speed:0.00}" : "—";
            Line($"{item.DamageLabel()} Damage", Color.white);
            Line($"Speed {speedStr}", new Color(0.9f, 0.9f, 0.9f));
            // Items with a damage range use its midpoint, so 8–15 at 1.4 s shows 11.5 / 1.4 = 8.2
            // per second; others use autoDamage, so 14 at 2 s shows 7.0.
            float avg = item.HasDamageRange ? (item.autoDamageMin + item.autoDamageMax) * 0.5f : item.autoDamage;
            if (speed > 0.05f && avg > 0.01f)
            {
                Line($"({avg / speed:0.0} damage per second)", Color.white);
            }

            // The 5.1 threshold hides the range row for 5-yard melee weapons and shows "Range 40
            // yd" for the wands.
            if (item.autoRange > 5.1f)
            {
                Line($"Range {item.autoRange:0} yd", new Color(0.85f, 0.85f, 0.85f));
            }
        }

        if (item.armor > 0)
        {
            Line($"{item.armor} Armor", Color.white);
        }

        // Stat bonuses (uncommon green)
        BonusLine("Stamina", item.stamina);
        BonusLine("Intellect", item.intellect);
        BonusLine("Strength", item.strength);
        BonusLine("Agility", item.agility);
        BonusLine("Spirit", item.spirit);

        // Flavor
        if (!string.IsNullOrEmpty(item.description))
        {
            Line(item.description, new Color(1f, 0.82f, 0f), 12);
        }

        // A zero or negative price adds no row.
        if (item.price > 0)
        {
            Line($"Sell Price: {item.price}g", new Color(1f, 0.85f, 0.2f), 12);
        }

        return lines;
    }
}
