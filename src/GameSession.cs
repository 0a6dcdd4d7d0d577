/*
 * Holds the chosen character's identity, instance state and hub spawn pose as one object that
 * survives scene loads. ApplyCharacter and RestoreIdentityFromRoster copy a CharacterRoster slot
 * into the session, correcting the faction to one the race allows and then clamping the race to
 * that faction. EnterWorld, BeginArenaInstance and LogoutToCharacterSelect drive the transitions
 * through SceneFlow. The leaving paths save the player's current pose to the roster before the
 * scene changes. On non-dedicated processes it also caps the frame rate, lowering it while the
 * window is unfocused.
 */
using System;
using FishNet;
using UnityEngine;

public class GameSession : MonoBehaviour
{
    public static GameSession Instance { get; private set; }

    public PlayerClass SelectedClass { get; set; }
    public FactionId Faction { get; set; }
    public RaceId Race { get; set; }
    public string CharacterName { get; set; } = "Challenger";
    public string ActiveCharacterId { get; set; }
    public InstanceType CurrentInstance { get; set; }
    public string InstanceId { get; private set; }
    public bool IsInWorld { get; private set; }
    public bool ClassChosen { get; set; }

    public bool UseTemporaryNpcClassSelect { get; set; }

    /// <summary>Hub spawn when arriving from character select (ground position). Overrides map SpawnHub.</summary>
    public Vector3 HubSpawnOverride { get; private set; }
    public float HubSpawnYaw { get; private set; }
    public bool HasHubSpawnOverride { get; private set; }

    private void Awake()
    {
        // The first session to awaken wins; any later copy, such as one placed in a reloaded
        // scene, destroys its own GameObject and stops.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        UnitGhostCollision.EnsureConfigured();
        ApplyClientFrameCap();

        // The id is only generated when empty; the "N" format gives 32 hex digits with no hyphens.
        if (string.IsNullOrEmpty(InstanceId))
        {
            InstanceId = Guid.NewGuid().ToString("N");
        }
    }

    private static void ApplyClientFrameCap()
    {
        if (ArenaDedicatedServer.IsDedicatedProcess)
        {
            return;
        }

        // The client runs at 60 fps with vsync; when unfocused it drops to 30 fps without vsync,
        // and a dedicated server keeps its own settings in both cases.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;
    }

    private void OnApplicationFocus(bool focused)
    {
        if (ArenaDedicatedServer.IsDedicatedProcess)
        {
            return;
        }

        if (focused)
        {
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = 60;
            return;
        }

        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
    }

    private void OnApplicationQuit()
    {
        // The pose is saved on quit only while a character is in the world, not from character
        // select.
        if (IsInWorld)
        {
            PersistActiveLogoutPose();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// AddComponent runs Awake immediately, so the new object registers itself as Instance and is
    /// kept across scene loads before it is returned.
    /// </summary>
    public static GameSession Ensure()
    {
        if (Instance != null)
        {
            return Instance;
        }

        var go = new GameObject("GameSession");
        return go.AddComponent<GameSession>();
    }

    public void ApplyCharacter(CharacterSlotData slot)
    {
        if (slot == null)
        {
            return;
        }

        ActiveCharacterId = slot.id;
        CharacterName = slot.displayName;
        SelectedClass = slot.Class;
        Race = slot.Race;
        // The slot's faction is kept only if its race is allowed there; otherwise the race's own
        // faction is used, and the race is then clamped to the resulting faction.
        Faction = FactionRules.IsRaceAllowed(slot.Race, slot.Faction)
            ? slot.Faction
            : FactionRules.FactionOf(slot.Race);
        Race = FactionRules.ClampRaceToFaction(Race, Faction);
        ClassChosen = true;
        CharacterRoster.LastSelectedId = slot.id;
        KeybindManager.BindToCharacter(slot.id);
        HudProfile.BindToCharacter(slot.id);
        HudCastModifiers.BindToCharacter(slot.id);
        // When the slot has no valid hub pose, the override flag is cleared so the map's SpawnHub
        // is used.
        if (slot.HasValidHubPose)
        {
            HubSpawnOverride = slot.HubPosition;
            HubSpawnYaw = slot.hubYaw;
            HasHubSpawnOverride = true;
        }
        else
        {
            HasHubSpawnOverride = false;
        }
    }

    public void EnterWorld(CharacterSlotData slot)
    {
        ApplyCharacter(slot);
        IsInWorld = true;
        ClearInstance();
        Time.timeScale = 1f;
        SceneFlow.LoadHub();
    }

    public void LogoutToCharacterSelect()
    {
        // The pose is saved first, while the player object still exists, because it is looked up
        // in the scene before networking stops and the scene is unloaded.
        PersistActiveLogoutPose();
        IsInWorld = false;
        ClassChosen = false;
        HasHubSpawnOverride = false;
        ClearInstance();
        Time.timeScale = 1f;

        FindAnyObjectByType<ArenaNetworkLauncher>()?.StopAll();

        SceneFlow.LoadCharacterSelect();
    }

    public void PersistActiveLogoutPose()
    {
        if (string.IsNullOrEmpty(ActiveCharacterId))
        {
            return;
        }

        // The local PlayerMove is preferred; otherwise the first active NetworkPlayerController
        // owned by this client is used, and if neither exists nothing is saved.
        PlayerMove move = FindAnyObjectByType<PlayerMove>();
        Transform player = move != null ? move.transform : null;
        if (player == null)
        {
            foreach (NetworkPlayerController net in FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (net != null && net.IsOwner)
                {
                    player = net.transform;
                    break;
                }
            }
        }

        if (player == null)
        {
            return;
        }

        CharacterRoster.SaveLogoutPosition(
            ActiveCharacterId,
            player.position,
            player.eulerAngles.y);
    }

    public void RefreshHubSpawnFromActiveCharacter()
    {
        // This may fill an empty ActiveCharacterId from the roster's last selected id before the
        // slot lookup.
        RestoreIdentityFromRoster();
        CharacterSlotData slot = CharacterRoster.Find(ActiveCharacterId);
        if (slot != null && slot.HasValidHubPose)
        {
            HubSpawnOverride = slot.HubPosition;
            HubSpawnYaw = slot.hubYaw;
            HasHubSpawnOverride = true;
        }
        else
        {
            HasHubSpawnOverride = false;
        }
    }

    public void RestoreIdentityFromRoster()
    {
        if (string.IsNullOrEmpty(ActiveCharacterId))
        {
            ActiveCharacterId = CharacterRoster.LastSelectedId;
        }

        CharacterSlotData slot = CharacterRoster.Find(ActiveCharacterId);
        if (slot == null)
        {
            return;
        }

        CharacterName = slot.displayName;
        SelectedClass = slot.Class;
        Race = slot.Race;
        Faction = FactionRules.IsRaceAllowed(slot.Race, slot.Faction)
            ? slot.Faction
            : FactionRules.FactionOf(slot.Race);
        Race = FactionRules.ClampRaceToFaction(Race, Faction);
        ClassChosen = true;
    }

    public void BeginArenaInstance()
    {
        // The current pose is saved before the slot is read back for the hub spawn, and every
        // arena entry gets a fresh InstanceId.
        PersistActiveLogoutPose();
        RefreshHubSpawnFromActiveCharacter();
        CurrentInstance = InstanceType.Arena;
        InstanceId = Guid.NewGuid().ToString("N");
    }

    public void ClearInstance()
    {
        CurrentInstance = InstanceType.None;
    }

    public bool PendingHubForceRespawn { get; set; }

    /// <summary>
    /// Being in the hub means in the world with no instance; EnterWorld and LogoutToCharacterSelect
    /// both clear the instance.
    /// </summary>
    public bool IsInHub => IsInWorld && CurrentInstance == InstanceType.None;
}
