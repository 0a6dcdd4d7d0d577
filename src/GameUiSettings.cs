/*
 * Keeps the UI layout-edit flag and the spell bar position in PlayerPrefs, saving after every
 * write. Changing the edit flag also raises LayoutEditChanged.
 */
using UnityEngine;

/// <summary>Persistent UI preferences (layout edit).</summary>
public static class GameUiSettings
{
    const string PrefEdit = "UI_LayoutEdit";
    const string PrefSpellX = "UI_SpellBarX";
    const string PrefSpellY = "UI_SpellBarY";

    public static bool LayoutEditMode { get; private set; }

    public static event System.Action LayoutEditChanged;

    public static void SetLayoutEditMode(bool on)
    {
        LayoutEditMode = on;
        PlayerPrefs.SetInt(PrefEdit, on ? 1 : 0);
        PlayerPrefs.Save();
        // Listeners are notified only after the new value is stored and saved.
        LayoutEditChanged?.Invoke();
    }

    public static void ToggleLayoutEditMode() => SetLayoutEditMode(!LayoutEditMode);

    public static Vector2 LoadSpellBarPos(Vector2 fallback)
    {
        // Only the X key is checked; if X exists but Y doesn't, GetFloat returns 0 for Y.
        if (!PlayerPrefs.HasKey(PrefSpellX))
            return fallback;
        return new Vector2(PlayerPrefs.GetFloat(PrefSpellX), PlayerPrefs.GetFloat(PrefSpellY));
    }

    public static void SaveSpellBarPos(Vector2 pos)
    {
        PlayerPrefs.SetFloat(PrefSpellX, pos.x);
        PlayerPrefs.SetFloat(PrefSpellY, pos.y);
        PlayerPrefs.Save();
    }
}
