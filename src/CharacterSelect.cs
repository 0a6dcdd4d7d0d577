using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent per-character save. A logged-in portal can hold several
/// characters; each selection remembers its Elo, class, race and last hub
/// position.
/// </summary>
[Serializable]
public class CharacterSlotData
{
    public string id;

    /// <summary>
    /// Chosen name. Falls back to the class display name when left blank.
    /// </summary>
    public string displayName = "Hero";

    public int playerClass;         // stored as int
    public int race;
    /// <summary>
    /// Overwritten from the race in Create, so a passed faction only picks which races are allowed.
    /// </summary>
    public int faction;             // FactionId — derived from race on create

    public float hubX;
    public float hubY;
    public float hubZ;
    public float hubYaw;
    public bool hasLogoutPos;

    public int elo;
    public int gold = 150;
    public string[] equippedIds = Array.Empty<string>();
    public string[] bagIds = Array.Empty<string>();

    // ---- Typed accessors over the int-backed fields ----

    public PlayerClass Class { get => (PlayerClass)playerClass; set => playerClass = (int)value; }
    public RaceId Race { get => (RaceId)race; set => race = (int)value; }
    public FactionId Faction { get => (FactionId)faction; set => faction = (int)value; }

    public Vector3 HubPosition => new Vector3(hubX, hubY, hubZ);

    public void SetLogoutPose(Vector3 pos, float yaw)
    {
        // Guard against bad saves (e.g. Y=-180 leaving the hero below the map).
        if (pos.y < -0.5f || pos.y > 40f)
            pos.y = 0f;

        hubX = pos.x;
        hubY = pos.y;
        hubZ = pos.z;
        hubYaw = yaw;
        hasLogoutPos = true;
    }

    public bool HasValidHubPose
    {
        get
        {
            if (!hasLogoutPos) return false;
            if (hubY < -0.5f || hubY > 40f) return false;
            return true;
        }
    }

    /// <summary>
    /// Builds a fresh slot. Race is clamped to the faction, the faction is
    /// derived from the race, and a blank name gets a class fallback.
    /// </summary>
    public static CharacterSlotData Create(string name, PlayerClass cls,
                                           RaceId race, FactionId faction)
    {
        // Order matters: the race is first forced into the requested faction, then the faction is
        // re-derived from the final race.
        race = FactionRules.ClampRaceToFaction(race, faction);
        faction = FactionRules.FactionOf(race);

        return new CharacterSlotData
        {
            id = Guid.NewGuid().ToString("N"),
            displayName = string.IsNullOrWhiteSpace(name)
                ? PlayerClassInfo.DisplayName(cls)
                : name.Trim(),
            playerClass = (int)cls,
            race = (int)race,
            faction = (int)faction,
            hubX = 0f,
            hubY = 0f,
            hubZ = -7f,
            hubYaw = 0f,
            hasLogoutPos = false,
            elo = 0,
            gold = 150,
            equippedIds = Array.Empty<string>(),
            bagIds = Array.Empty<string>()
        };
    }
}

/// <summary>JSON container stored in PlayerPrefs. Survives restarts.</summary>
[Serializable]
internal class CharacterRosterSave
{
    public CharacterSlotData[] characters = Array.Empty<CharacterSlotData>();
    public string lastSelectedId = "";
}

/// <summary>
/// Static accessor for the persistent character list. The portal screen
/// reads and writes through here; the rest of the game reads the
/// CharacterSlotData of the currently selected slot to know who the local
/// player is.
/// </summary>
public static class CharacterRoster
{
    private const string PrefKey = "ArenaPrototype.CharacterRoster.v1";
    private const int MaxSlots = 5;

    private static CharacterRosterSave _cache;

    public static int MaxCharacterSlots => MaxSlots;

    public static CharacterSlotData[] GetAll()
    {
        EnsureLoaded();
        // Returns the live cached array; edits to its elements change the cache but are only
        // written out on the next Save.
        return _cache.characters ?? Array.Empty<CharacterSlotData>();
    }

    public static CharacterSlotData Find(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        foreach (var c in GetAll())
            if (c != null && c.id == id) return c;
        return null;
    }

    public static string LastSelectedId
    {
        get { EnsureLoaded(); return _cache.lastSelectedId; }
        // Null becomes an empty string, and every set writes to PlayerPrefs at once.
        set { EnsureLoaded(); _cache.lastSelectedId = value ?? ""; Save(); }
    }

    public static bool CanCreateMore => GetAll().Length < MaxSlots;

    /// <summary>
    /// Adds a new character and selects it. It has no logout pose until its
    /// first logout.
    /// </summary>
    public static CharacterSlotData Create(string name, PlayerClass cls,
                                           RaceId race, FactionId faction)
    {
        EnsureLoaded();
        if (!CanCreateMore) return null;
        // Unplayable classes fall back to Dps instead of failing the create.
        if (!PlayerClassInfo.IsPlayable(cls)) cls = PlayerClass.Dps;

        var slot = CharacterSlotData.Create(name, cls, race, faction);

        // A new array is built instead of appending in place, so arrays handed out by GetAll keep
        // their old length.
        var list = new List<CharacterSlotData>(_cache.characters ?? Array.Empty<CharacterSlotData>());
        list.Add(slot);
        _cache.characters = list.ToArray();
        _cache.lastSelectedId = slot.id;

        Save();
        return slot;
    }

    public static bool Delete(string id)
    {
        EnsureLoaded();
        var list = new List<CharacterSlotData>();
        bool found = false;
        foreach (var c in _cache.characters ?? Array.Empty<CharacterSlotData>())
        {
            // Null entries are dropped while rebuilding, so a delete also compacts the list.
            if (c != null && c.id == id)
            {
                found = true;
                continue;
            }
            if (c != null) list.Add(c);
        }

        if (!found) return false;

        _cache.characters = list.ToArray();
        if (_cache.lastSelectedId == id)
            _cache.lastSelectedId = list.Count > 0 ? list[0].id : "";

        Save();
        return true;
    }

    /// <summary>Call on clean quit so the next login restores the same spot.</summary>
    public static void SaveLogoutPosition(string id, Vector3 pos, float yaw)
    {
        // Find loads the cache itself, so there is no explicit EnsureLoaded here.
        var slot = Find(id);
        if (slot == null) return;
        slot.SetLogoutPose(pos, yaw);
        Save();
    }

    /// <summary>Replace the in-place slot's fields and persist to disk.</summary>
    public static void UpdateSlot(CharacterSlotData slot)
    {
        if (slot == null) return;
        EnsureLoaded();
        var list = _cache.characters;
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] != null && list[i].id == slot.id)
            {
                list[i] = slot;
                Save();
                return;
            }
        }
    }

    // ---- internals ----

    private static void EnsureLoaded()
    {
        if (_cache != null) return;
        if (PlayerPrefs.HasKey(PrefKey))
        {
            try { _cache = JsonUtility.FromJson<CharacterRosterSave>(PlayerPrefs.GetString(PrefKey)); }
            catch { _cache = null; }
        }
        if (_cache == null) _cache = new CharacterRosterSave();
        // Arrays are filled in with empties so callers can read them without null checks.
        if (_cache.characters == null) _cache.characters = Array.Empty<CharacterSlotData>();
        foreach (var c in _cache.characters)
        {
            if (c == null) continue;
            if (c.equippedIds == null) c.equippedIds = Array.Empty<string>();
            if (c.bagIds == null) c.bagIds = Array.Empty<string>();
        }
        // Migrate: existing saves have gold=0 from before the economy. Give
        // them the starter purse on first load so they don't look broken.
        if (!PlayerPrefs.HasKey(EconomyKeyForMigration))
        {
            foreach (var c in _cache.characters)
                if (c != null && c.gold <= 0) c.gold = 150;
            PlayerPrefs.SetInt(EconomyKeyForMigration, 1);
            // Save re-enters EnsureLoaded, but _cache is already set so it returns at once and
            // there is no recursion.
            Save();
        }
    }

    private const string EconomyKeyForMigration = "ArenaPrototype.EconomyInit.v1";

    private static void Save()
    {
        EnsureLoaded();
        PlayerPrefs.SetString(PrefKey, JsonUtility.ToJson(_cache));
        PlayerPrefs.Save();
    }

    /// <summary>Dev helper: drop in-memory cache so the next read hits disk.</summary>
    public static void ReloadFromDisk()
    {
        _cache = null;
        EnsureLoaded();
    }
}

/// <summary>Bootstrap shim for the select scene.</summary>
public class CharacterSelectBootstrap : MonoBehaviour
{
    private void Awake()
    {
        GameSession.Ensure();
        // The select scene may be entered from gameplay with time paused or the cursor locked, so
        // both are reset here.
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        if (GetComponent<CharacterSelectController>() == null)
            gameObject.AddComponent<CharacterSelectController>();
    }
}
