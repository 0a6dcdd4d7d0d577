/*
 * Builds a row or column of action slots and passes ability assignment and refreshes on to each
 * slot. Build must run first. It adds a background, an inset "Slots" container with a layout
 * group, and slotCount HudActionSlot children, then sizes the root to fit them. ApplyAbilities and
 * Refresh then loop over the slots Build created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Populate slots after <see cref="Build"/> via <see cref="ApplyAbilities"/>.</summary>
public class HudActionBar : MonoBehaviour
{
    public string BarId;
    /// <summary>
    /// Kept in creation order, so list position i is the child "Slot_i" and the index given to that
    /// slot's Build.
    /// </summary>
    readonly List<HudActionSlot> _slots = new List<HudActionSlot>();
    HorizontalLayoutGroup _layout;
    public IReadOnlyList<HudActionSlot> Slots => _slots;

    public void Build(HudController hud, string barId, int slotCount, bool vertical = false)
    {
        BarId = barId;
        HudTheme t = HudTheme.Current;
        RectTransform root = GetComponent<RectTransform>();
        Image bg = HudUi.Image(root, "Bg", t.barBg);
        bg.raycastTarget = true;
        RectTransform inner = HudUi.Root(root, "Slots");
        HudUi.Stretch(inner);
        inner.offsetMin = new Vector2(4f, 4f);
        if (vertical)
        {
            VerticalLayoutGroup vlg = inner.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = t.slotGap;
            vlg.childAlignment = TextAnchor.UpperCenter;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandWidth = false;
            vlg.childForceExpandHeight = false;
            // Only the horizontal layout group is kept in a field; for vertical bars _layout stays
            // null.
            _layout = null;
        }
        else
        {
            _layout = inner.gameObject.AddComponent<HorizontalLayoutGroup>();
            _layout.spacing               = t.slotGap;
            _layout.childAlignment       = TextAnchor.MiddleCenter;
            _layout.childControlWidth    = true;
            _layout.childControlHeight   = true;
            _layout.childForceExpandWidth = false;
            _layout.childForceExpandHeight = false;
        }
        inner.offsetMax = new Vector2(-4f, -4f);

        for (int i = 0; i < slotCount; i++)
        {
            RectTransform sr = HudUi.Root(inner, $"Slot_{i}");
            // The layout group controls child size, so the LayoutElement's preferred size fixes
            // each slot at slotSize square.
            LayoutElement le = sr.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth  = t.slotSize;
            le.preferredHeight = t.slotSize;
            HudActionSlot slot = sr.gameObject.AddComponent<HudActionSlot>();
            slot.Build(hud, barId, i);
            _slots.Add(slot);
        }

        // The 4 px inset on each side adds up to 8. For example, 5 horizontal slots of size 40
        // with gap 4 give a width of 5*(40+4)+8 = 228 and a height of 40+16 = 56.
        float pad = 8f;
        if (vertical)
        {
            root.sizeDelta = new Vector2(t.slotSize + pad * 2f, slotCount * (t.slotSize + t.slotGap) + pad);
        }
        else
        {
            root.sizeDelta = new Vector2(slotCount * (t.slotSize + t.slotGap) + pad, t.slotSize + pad * 2f);
        }
    }

    public void ApplyAbilities(string[] ids)
    {
        for (int i = 0; i < _slots.Count; i++)
        {
            // Slots past the end of ids, or all slots when ids is null, are cleared by passing
            // null.
            string id = ids != null && i < ids.Length ? ids[i] : null;
            _slots[i].SetAbility(id);
        }
    }

    public void Refresh(CombatAbilityBridge bridge, Func<string, int, string> keyLabel)
    {
        for (int i = 0; i < _slots.Count; i++)
        {
            _slots[i].RefreshVisual(bridge);
            // keyLabel receives the bar id and slot index. A null delegate gives a null label,
            // which SetKeyLabel shows as empty text.
            _slots[i].SetKeyLabel(keyLabel?.Invoke(BarId, i));
        }
    }
}
