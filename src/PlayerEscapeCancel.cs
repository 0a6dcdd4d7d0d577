/*
 * Turns each Escape press into one step of backing out. If any UI layer is open, the first one
 * found is closed and the press ends there. Only when nothing was open does the press clear the
 * target and focus, stop auto-attack and casts, sheathe the weapon and cancel animations.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Escape: close UI in order, then clear targeting/casting for this player.</summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(-50)]
public class PlayerEscapeCancel : MonoBehaviour
{
    private NetworkPlayerController _net;

    private void Awake()
    {
        _net = GetComponent<NetworkPlayerController>();
    }

    private void Update()
    {
        // With no NetworkPlayerController, the component always handles Escape; with one, only the
        // owner's copy does.
        if (_net != null && !_net.IsOwner)
            return;

        var keyboard = Keyboard.current;
        if (keyboard == null || !keyboard.escapeKey.wasPressedThisFrame)
            return;

        if (TryCloseUiFirst())
            return;

        CancelCombatAndTarget();
    }

    /// <summary>
    /// Checks the layers in a fixed order (options menu, character sheet, vendor, social UI, NPC
    /// dialogue, HUD edit mode) and closes at most one per press. For example, with a vendor and a
    /// dialogue both open, the first press closes only the vendor.
    /// </summary>
    private bool TryCloseUiFirst()
    {
        // While the options menu reports IsListening, Escape is used up with nothing closed and no
        // combat cancel.
        if (OptionsMenu.Instance != null && OptionsMenu.Instance.IsListening)
            return true;
        if (OptionsMenu.Instance != null && OptionsMenu.Instance.IsOpen)
        {
            OptionsMenu.Instance.Close();
            return true;
        }

        var sheet = GetComponent<CharacterSheetUI>();
        if (sheet != null && sheet.IsOpen)
        {
            sheet.SetOpen(false);
            return true;
        }

        if (VendorUI.Instance != null && VendorUI.Instance.IsOpen)
        {
            VendorUI.Instance.Close();
            return true;
        }

        var social = GetComponent<PlayerSocialUI>();
        if (social != null && social.TryCloseEscapeUi())
            return true;

        if (NpcInteract.CloseAnyOpenDialogue())
            return true;

        var hud = HudController.Instance;
        if (hud != null && hud.EditMode)
        {
            hud.SetEditMode(false);
            return true;
        }

        // False means no layer was open, so Update goes on to cancel combat.
        return false;
    }

    /// <summary>
    /// Public so other code can run the same reset. Each component is looked up and skipped if it
    /// is absent, and both casters receive true in CancelActiveCast.
    /// </summary>
    public void CancelCombatAndTarget()
    {
        var targeting = GetComponent<TargetingSystem>();
        targeting?.ClearTarget();
        targeting?.ClearFocus();

        var auto = GetComponent<AutoAttack>();
        auto?.StopAttack(null);

        var dps = GetComponent<DpsCombat>();
        dps?.CancelActiveCast(true);

        var healer = GetComponent<HealerCombat>();
        healer?.CancelActiveCast(true);

        var wv = GetComponent<WeaponVisual>();
        wv?.CancelSwing();
        wv?.SetDrawn(false, 0.65f);

        var anim = GetComponent<UnitAnimDriver>();
        anim?.CancelAttackPulse();
        anim?.CancelEmote();
    }
}
