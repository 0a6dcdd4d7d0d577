/*
 * Draws immediate-mode GUI chips for a unit's crowd control, diminishing returns, school locks and
 * one heal-over-time buff, reading only components already on the unit. Each draw method looks up
 * the components, tests each state flag and passes a running x to Chip, which paints one chip and
 * returns where the next one starts, so chips line up left to right in call order. DrawWorldAuras
 * projects a world point to the screen and reuses DrawAuras at compact height. GUI drawing calls
 * must run during OnGUI.
 */
using UnityEngine;

/// <summary>
/// Lightweight front-end for aura state: reads real statuses from the unit and renders compact chips
/// on top of and below the target frame. Server-authority is preserved — this script never grants
/// state, it only visualizes what the server already set.
/// </summary>
public static class StatusUi
{
    /// <summary>
    /// CC + DR + school locks, rendered as a compact row starting at (x,y). `compact` shrinks the chip
    /// height for nameplates.
    /// </summary>
    public static void DrawAuras(Rect area, GameObject unit, bool compact = false)
    {
        // A null unit draws nothing, and any missing component simply skips its chips.
        if (unit == null) return;
        float x = area.x, y = area.y;
        float h = compact ? 14f : 16f;
        float gap = 4f;

        var cc    = unit.GetComponent<CrowdControl>();
        var dr    = unit.GetComponent<DiminishingReturns>();
        var locks = unit.GetComponent<SchoolLock>();

        if (cc != null)
        {
            // Each active state adds a chip and moves x right by the chip width plus gap, so the
            // order polymorph, stun, root, snare, DR, locks sets the left-to-right order.
            if (cc.IsPolymorphed) x = Chip(x, y, h, $"POLY {cc.PolyTimeLeft:0.0}", new Color(1f, 0.85f, 0.40f), gap);
            if (cc.IsStunned)     x = Chip(x, y, h, $"STUN {cc.StunTimeLeft:0.0}", new Color(1f, 0.80f, 0.25f), gap);
            if (cc.IsRooted)      x = Chip(x, y, h, $"ROOT {cc.RootTimeLeft:0.0}", new Color(0.45f, 0.85f, 1f), gap);
            if (cc.IsSnared)      x = Chip(x, y, h, $"SNARE {cc.SnareTimeLeft:0.0}", new Color(0.40f, 0.70f, 1f), gap);
        }
        // The DR chip shows while a window runs or the unit is immune, and is red when immune and
        // orange otherwise.
        if (dr != null && (dr.HasActiveWindow || dr.IsImmune))
            x = Chip(x, y, h, $"{dr.NextLabel} {dr.WindowTimeLeft:0.0}s",
                dr.IsImmune ? new Color(1f, 0.35f, 0.35f) : new Color(0.95f, 0.65f, 0.25f), gap);
        if (locks != null)
        {
            if (locks.IsLocked(SpellSchool.Arcane)) x = Chip(x, y, h, $"SIL A {locks.TimeLeft(SpellSchool.Arcane):0.0}", new Color(0.75f, 0.45f, 1f), gap);
            if (locks.IsLocked(SpellSchool.Frost))  x = Chip(x, y, h, $"SIL F {locks.TimeLeft(SpellSchool.Frost):0.0}",  new Color(0.55f, 0.75f, 1f), gap);
            if (locks.IsLocked(SpellSchool.Holy))   x = Chip(x, y, h, $"SIL H {locks.TimeLeft(SpellSchool.Holy):0.0}",   new Color(1f, 0.90f, 0.50f), gap);
        }
    }

    /// <summary>Beneficial chips stacked in the 20px strip directly above the target frame.</summary>
    public static void DrawBuffsAbove(Rect frameRect, GameObject unit)
    {
        if (unit == null) return;
        // The strip starts 20 px above the frame top, so a 16 px chip leaves 4 px before the
        // frame.
        float y = frameRect.y - 20f;
        float x = frameRect.x + 4f;
        float h = 16f;
        float gap = 3f;
        var hot = unit.GetComponent<HotBuff>();
        if (hot != null && hot.IsActive) x = Chip(x, y, h, $"{hot.Label} {hot.TimeLeft:0.0}", new Color(0.35f, 1f, 0.55f), gap);
    }

    /// <summary>Hostile chips stacked just under the frame.</summary>
    public static void DrawDebuffsBelow(Rect frameRect, GameObject unit)
    {
        if (unit == null) return;
        // GUI y grows downward, so yMax + 2 puts the row 2 px under the frame's bottom edge.
        float y = frameRect.yMax + 2f;
        float x = frameRect.x + 4f;
        float h = 16f;
        float gap = 3f;
        var cc    = unit.GetComponent<CrowdControl>();
        var dr    = unit.GetComponent<DiminishingReturns>();
        var locks = unit.GetComponent<SchoolLock>();
        if (cc != null)
        {
            if (cc.IsPolymorphed) x = Chip(x, y, h, $"POLY {cc.PolyTimeLeft:0.0}", new Color(1f, 0.85f, 0.40f), gap);
            if (cc.IsStunned)     x = Chip(x, y, h, $"STUN {cc.StunTimeLeft:0.0}", new Color(1f, 0.80f, 0.25f), gap);
            if (cc.IsRooted)      x = Chip(x, y, h, $"ROOT {cc.RootTimeLeft:0.0}", new Color(0.45f, 0.85f, 1f), gap);
            if (cc.IsSnared)      x = Chip(x, y, h, $"SNARE {cc.SnareTimeLeft:0.0}", new Color(0.40f, 0.70f, 1f), gap);
        }
        if (locks != null)
        {
            if (locks.IsLocked(SpellSchool.Arcane)) x = Chip(x, y, h, $"LOCK Arcane {locks.TimeLeft(SpellSchool.Arcane):0.0}", new Color(0.75f, 0.45f, 1f), gap);
            if (locks.IsLocked(SpellSchool.Frost))  x = Chip(x, y, h, $"LOCK Frost {locks.TimeLeft(SpellSchool.Frost):0.0}", new Color(0.55f, 0.75f, 1f), gap);
            if (locks.IsLocked(SpellSchool.Holy))   x = Chip(x, y, h, $"LOCK Holy {locks.TimeLeft(SpellSchool.Holy):0.0}", new Color(1f, 0.90f, 0.50f), gap);
        }
        // DR is the last chip in this row, so the x it returns is not kept.
        if (dr != null && (dr.HasActiveWindow || dr.IsImmune))
            Chip(x, y, h, $"DR {dr.NextLabel}", dr.IsImmune ? new Color(1f, 0.35f, 0.35f) : new Color(0.95f, 0.65f, 0.25f), gap);
    }

    /// <summary>Draws aura chips above a world unit (nameplates/overhead).</summary>
    public static void DrawWorldAuras(Transform unit, float yOffset = 2.55f)
    {
        if (unit == null || Camera.main == null) return;
        Vector3 sp = Camera.main.WorldToScreenPoint(unit.position + Vector3.up * yOffset);
        // A z below 0.1 means the point is behind or almost on the camera plane, so nothing is
        // drawn.
        if (sp.z < 0.1f) return;
        float w = 200f, h = 18f;
        // Screen y counts up from the bottom and GUI y counts down from the top, so Screen.height
        // - sp.y flips it. The row starts 70 px left of the projected point.
        var area = new Rect(sp.x - 70f, Screen.height - sp.y, w, h);
        DrawAuras(area, unit.gameObject, compact: true);
    }

    /// <summary>
    /// Width is 11 px per character plus 10, clamped to 52..130. For example, "STUN 3.2" has 8
    /// characters and gives 98 px, so the next chip starts at x + 98 + gap. A 3-character text
    /// gives 43 px, which is raised to 52.
    /// </summary>
    private static float Chip(float x, float y, float h, string text, Color color, float gap)
    {
        float w = Mathf.Clamp(text.Length * 11f + 10f, 52f, 130f);
        // A 70% black backing is drawn first, then a 3 px stripe in the chip colour along its left
        // edge.
        GUI.color = new Color(0f, 0f, 0f, 0.7f);
        GUI.DrawTexture(new Rect(x, y, w, h), GuiUtil.White);
        GUI.color = color;
        GUI.DrawTexture(new Rect(x, y, 3f, h), GuiUtil.White);
        var style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 10, fontStyle = FontStyle.Bold };
        style.normal.textColor = color;
        // GUI.color multiplies label colours, so it is reset to white to let
        // style.normal.textColor show unchanged. This also leaves white for later GUI calls.
        GUI.color = Color.white;
        GUI.Label(new Rect(x, y, w, h), text, style);
        return x + w + gap;
    }
}
