using UnityEngine;

/// <summary>
/// Canvas HUD owner: action bars, chat panel, spellbook and edit mode. Declared with the members
/// its callers use; the canvas HUD issue writes it. Until then the IMGUI HUD stays in charge.
/// </summary>
public class HudController : MonoBehaviour
{
    public static HudController Instance { get; private set; }

    /// <summary>False: the IMGUI frames and spell bar draw instead.</summary>
    public static bool IsCanvasHudActive => false;

    /// <summary>False: the combat components read their own hotkeys.</summary>
    public static bool OwnsAbilityHotkeys => false;

    public bool EditMode { get; private set; }
    public bool ChatFocused => false;

    public static HudController EnsureOn(GameObject go)
    {
        var hud = go.GetComponent<HudController>();
        if (hud == null)
            hud = go.AddComponent<HudController>();
        Instance = hud;
        return hud;
    }

    public void Configure(bool showBars, bool editMode)
    {
    }

    public void SetEditMode(bool on)
    {
        EditMode = on;
    }

    public void Rebuild()
    {
    }

    public void ReloadBindsFromProfile()
    {
    }

    public void SetSlotAbility(string barId, int index, string abilityId)
    {
    }

    public void ActivateSlot(string barId, int index)
    {
    }

    public void BeginListenBind(string bindId)
    {
    }

    public void NotifyPanelSelected(string panelId)
    {
    }

    public void CommitPanelTransform(string panelId, RectTransform rt)
    {
    }

    public bool ShouldShowPanel(string panelId)
    {
        return false;
    }

    public void SetSpellbookVisible(bool visible)
    {
    }
}
