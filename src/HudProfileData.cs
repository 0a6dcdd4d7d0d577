using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A HUD-beállítások: panelek (pozíció/skála/lock/láthatóság/ability-id-k),
/// gomb- és panel-kötések (gomb id -> HudKeyChord).
/// </summary>
[Serializable]
public class HudPanelState
{
    public string id;
    /// <summary>
    /// Defaults anchor panels at the bottom centre with no offset.
    /// </summary>
    public float anchorX = 0.5f;
    public float anchorY;
    public float posX;
    public float posY;
    public float scale = 1f;
    public bool visible = true;
    public bool locked;
    /// <summary>
    /// Defaults to twelve slots; abilityIds starts empty, never null, for new panels.
    /// </summary>
    public int slots = 12;
    public string[] abilityIds = Array.Empty<string>();
}

[Serializable]
public class HudProfileData
{
    /// <summary>
    /// Version of the bind format stored with the profile.
    /// </summary>
    public int bindSchema;
    public string name = "World";
    public string characterId = "";
    public List<HudPanelState> panels = new List<HudPanelState>();
    public List<HudBindEntry> binds = new List<HudBindEntry>();
    public bool showSlotKeyLabels = true;   // a hotbar ikon saroka: keybind vs index
}

[Serializable]
public class HudBindEntry
{
    /// <summary>
    /// Identifies what the chord triggers; one entry per bound target.
    /// </summary>
    public string target;              // button/panel/scroll id
    public HudKeyChord chord;
}
