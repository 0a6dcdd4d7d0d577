/*
 * Sets up a player object for one class, adding any missing gameplay, UI and resource components
 * and switching each on or off for that class and for arena versus hub. Apply is the main entry:
 * it replaces an unplayable class with Dps, records the choice, and ensures every component it
 * later configures exists before enabling the matching combat script and either mana or Warpath.
 * Per-character keybinds and HUD settings are bound to the session's active character id, or
 * "default", before the HUD is rebuilt. SetHubUiPreview only toggles HUD edit mode outside arena
 * and keeps the older SpellUI and UnitFramesUI off.
 */
using UnityEngine;

public class ClassLoadout : MonoBehaviour
{
    /// <summary>
    /// References cached by Apply; SetHubUiPreview looks the spell UI and frames up again if they
    /// are still null.
    /// </summary>
    private DpsCombat _dps;

    private MeleeCombat _melee;

    private HealerCombat _healer;

    private TargetingSystem _targeting;

    private SpellUI _spellUi;

    private UnitFramesUI _frames;

    private PlayerDeath _death;

    private RoundManager _round;

    private GameRestart _restart;

    private HudController _hud;

    public PlayerClass CurrentClass { get; private set; }

    public bool IsArenaMode { get; private set; }

    public void Apply(PlayerClass playerClass, bool arenaMode)
    {
        // Done first, so every step below sees a playable class.
        if (!PlayerClassInfo.IsPlayable(playerClass))
        {
            playerClass = PlayerClass.Dps;
        }

        CurrentClass = playerClass;
        IsArenaMode = arenaMode;

        // Get-or-add makes Apply repeatable: a second call reuses existing components instead of
        // adding duplicates.
        _dps = TryGetComponent(out DpsCombat dps) ? dps : gameObject.AddComponent<DpsCombat>();
        _melee = TryGetComponent(out MeleeCombat melee) ? melee : gameObject.AddComponent<MeleeCombat>();
        _healer = TryGetComponent(out HealerCombat healer) ? healer : gameObject.AddComponent<HealerCombat>();
        // TargetingSystem is only looked up, never added, so it is null-checked further down.
        _targeting = GetComponent<TargetingSystem>();
        _spellUi = TryGetComponent(out SpellUI spellUi) ? spellUi : gameObject.AddComponent<SpellUI>();
        _frames = TryGetComponent(out UnitFramesUI frames) ? frames : gameObject.AddComponent<UnitFramesUI>();
        _death = TryGetComponent(out PlayerDeath death) ? death : gameObject.AddComponent<PlayerDeath>();
        _round = TryGetComponent(out RoundManager round) ? round : gameObject.AddComponent<RoundManager>();
        _restart = TryGetComponent(out GameRestart restart) ? restart : gameObject.AddComponent<GameRestart>();
        if (GetComponent<OptionsMenu>() == null)
        {
            gameObject.AddComponent<OptionsMenu>();
        }

        if (GetComponent<VendorUI>() == null)
        {
            gameObject.AddComponent<VendorUI>();
        }

        Equipment equipment = TryGetComponent(out Equipment eq) ? eq : gameObject.AddComponent<Equipment>();
        // The starter loadout is set before the weapon visual is added or refreshed, so it reads
        // the new gear.
        equipment.EnsureStarterLoadout(playerClass);
        if (GetComponent<WeaponVisual>() == null)
        {
            gameObject.AddComponent<WeaponVisual>();
        }
        else
        {
            GetComponent<WeaponVisual>().Refresh();
        }

        CombatStatsTracker.Ensure(gameObject);
        if (GetComponent<CombatPresence>() == null)
        {
            gameObject.AddComponent<CombatPresence>();
        }

        CharacterStats characterStats = TryGetComponent(out CharacterStats stats) ? stats : gameObject.AddComponent<CharacterStats>();
        characterStats.ApplyClassDefaults(playerClass);

        AutoAttack autoAttack = TryGetComponent(out AutoAttack aa) ? aa : gameObject.AddComponent<AutoAttack>();
        autoAttack.enabled = true;
        if (GetComponent<TargetMarker>() == null)
        {
            gameObject.AddComponent<TargetMarker>();
        }
        if (GetComponent<PlayerEscapeCancel>() == null)
        {
            gameObject.AddComponent<PlayerEscapeCancel>();
        }

        (TryGetComponent(out CharacterSheetUI sheet) ? sheet : gameObject.AddComponent<CharacterSheetUI>()).enabled = !arenaMode;

        // Only Dps, Melee and Healer have a combat script here; any other playable class leaves
        // all three disabled.
        bool isDps = playerClass == PlayerClass.Dps;
        bool isMelee = playerClass == PlayerClass.Melee;
        bool isHealer = playerClass == PlayerClass.Healer;

        _dps.enabled = isDps;
        _melee.enabled = isMelee;
        _healer.enabled = isHealer;
        if (_targeting != null)
        {
            _targeting.enabled = true;
        }

        if (GetComponent<CombatAbilityBridge>() == null)
        {
            gameObject.AddComponent<CombatAbilityBridge>();
        }

        // A missing session or empty character id falls back to the "default" profile.
        GameSession session = GameSession.Instance;
        string profileChar = session != null && !string.IsNullOrEmpty(session.ActiveCharacterId)
            ? session.ActiveCharacterId
            : "default";
        // Profiles are bound before the HUD rebuild so the HUD reads this character's settings.
        KeybindManager.BindToCharacter(profileChar);
        HudProfile.BindToCharacter(profileChar);
        HudCastModifiers.BindToCharacter(profileChar);
        _hud = HudController.EnsureOn(gameObject);
        _hud.Rebuild();
        _hud.Configure(showBars: true, editMode: false);
        if (arenaMode)
        {
            _hud.SetEditMode(false);
        }

        AutoAttack attack = GetComponent<AutoAttack>();
        if (attack != null)
        {
            // The AutoAttack swing GUI is turned off on every Apply.
            attack.UseLegacySwingGui = false;
        }

        if (_spellUi != null)
        {
            // SpellUI and UnitFramesUI are added above but kept disabled.
            _spellUi.enabled = false;
        }

        if (_frames != null)
        {
            _frames.enabled = false;
        }

        // Death handling and rounds run only in arena mode.
        if (_death != null)
        {
            _death.enabled = arenaMode;
        }

        if (_round != null)
        {
            _round.enabled = arenaMode;
        }

        TeamMember teamMember = GetComponent<TeamMember>();
        if (teamMember != null)
        {
            teamMember.role = PlayerClassInfo.ToRole(playerClass);
            // "You" stays only when the session has no character name; the check after the visual
            // overrides it.
            teamMember.displayName = "You";
        }

        UnitVisual unitVisual = GetComponent<UnitVisual>();
        if (unitVisual != null)
        {
            // With a session, the look follows the session race and the class; without one, only
            // two kits exist: AllyHealer for Healer, PlayerDps otherwise.
            if (session != null)
            {
                unitVisual.Apply(session.Race, playerClass);
            }
            else if (isHealer)
            {
                unitVisual.Apply(UnitVisual.Kit.AllyHealer);
            }
            else
            {
                unitVisual.Apply(UnitVisual.Kit.PlayerDps);
            }
        }

        if (teamMember != null && session != null && !string.IsNullOrEmpty(session.CharacterName))
        {
            teamMember.displayName = session.CharacterName;
        }

        ManaResource mana = GetComponent<ManaResource>();
        WarpathResource warpath = GetComponent<WarpathResource>();

        // Melee uses Warpath at its default maximum; every other class uses mana, 300 for Healer
        // and 100 otherwise. The unused resource is disabled, not removed.
        if (isMelee)
        {
            if (warpath == null)
            {
                warpath = gameObject.AddComponent<WarpathResource>();
            }

            warpath.enabled = true;
            warpath.Configure(WarpathResource.DefaultMax, true);
            if (mana != null)
            {
                mana.enabled = false;
            }
        }
        else
        {
            if (mana == null)
            {
                mana = gameObject.AddComponent<ManaResource>();
            }

            mana.enabled = true;
            if (isHealer)
            {
                mana.ConfigureMax(300f, true);
            }
            else
            {
                mana.ConfigureMax(100f, true);
            }

            if (warpath != null)
            {
                warpath.enabled = false;
            }
        }
    }

    /// <summary>RAF hub: frame editor only — combat/mana stay class-accurate.</summary>
    public void SetHubUiPreview(bool on)
    {
        // In arena the HUD keeps the non-edit setup from Apply.
        if (IsArenaMode)
        {
            return;
        }

        // Ensured here too, in case the preview runs on an object Apply has not set up.
        if (GetComponent<CombatAbilityBridge>() == null)
        {
            gameObject.AddComponent<CombatAbilityBridge>();
        }

        _hud = HudController.EnsureOn(gameObject);
        _hud.Configure(showBars: true, editMode: on);
        _hud.SetEditMode(on);
        if (_spellUi == null)
        {
            _spellUi = GetComponent<SpellUI>();
        }

        if (_frames == null)
        {
            _frames = GetComponent<UnitFramesUI>();
        }

        if (_spellUi != null)
        {
            _spellUi.enabled = false;
        }

        if (_frames != null)
        {
            _frames.enabled = false;
        }
    }
}
