/*
 * Keeps the local player in the scene after death and freezes it. Awake makes sure a Health exists
 * that is not destroyed on death, sets its maximum to 150 and listens for Died. OnDied marks the
 * player dead once, plays the death animation, turns off movement, the CharacterController and
 * each combat and targeting component it finds, and frees the cursor. ResetForNewRound clears the
 * flag and turns the same components back on. OnGUI shows a banner only while the flag is set.
 */
using UnityEngine;

/// <summary>
/// Local player remains in the arena but cannot act until the round is reset.
/// </summary>
public class PlayerDeath : MonoBehaviour
{
    private bool _dead;
    public bool IsDeadScreen => _dead;

    private void Awake()
    {
        // Reuses an existing Health or adds one, so the Died subscription below always has a
        // source.
        var health = TryGetComponent(out Health h) ? h : gameObject.AddComponent<Health>();
        // Keeps the object alive at zero health, so OnDied and ResetForNewRound act on the same
        // object.
        health.SetDestroyOnDeath(false);
        health.SetMaxHp(150f, true);
        health.Died += OnDied;
    }

    private void OnDestroy()
    {
        var health = GetComponent<Health>();
        if (health != null)
            health.Died -= OnDied;
    }

    private void OnDied(Health _)
    {
        // A second Died event is ignored, so the animation and shutdown run only once until
        // ResetForNewRound clears the flag.
        if (_dead)
            return;
        _dead = true;

        GetComponent<UnitAnimDriver>()?.PlayDeath();

        var move = GetComponent<PlayerMove>();
        if (move != null) move.enabled = false;
        var net = GetComponent<NetworkPlayerMotor>();
        if (net != null) net.enabled = false;
        var cc = GetComponent<CharacterController>();
        if (cc != null) cc.enabled = false;

        var dps = GetComponent<DpsCombat>();
        if (dps != null) dps.enabled = false;
        var melee = GetComponent<MeleeCombat>();
        if (melee != null) melee.enabled = false;
        var healer = GetComponent<HealerCombat>();
        if (healer != null) healer.enabled = false;
        var targeting = GetComponent<TargetingSystem>();
        if (targeting != null) targeting.enabled = false;
        var auto = GetComponent<AutoAttack>();
        if (auto != null)
        {
            // StopAttack is called while the component is still enabled, before it is switched
            // off.
            auto.StopAttack(null);
            auto.enabled = false;
        }

        // The cursor is unlocked and shown, so the mouse is free while spectating.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void ResetForNewRound()
    {
        // Clearing the flag hides the death banner and lets the next Died event run OnDied again.
        _dead = false;

        GetComponent<UnitAnimDriver>()?.ResetAfterDeath();

        var move = GetComponent<PlayerMove>();
        if (move != null) move.enabled = true;
        var net = GetComponent<NetworkPlayerMotor>();
        if (net != null) net.enabled = true;
        var cc = GetComponent<CharacterController>();
        if (cc != null) cc.enabled = true;

        var dps = GetComponent<DpsCombat>();
        if (dps != null) dps.enabled = true;
        var melee = GetComponent<MeleeCombat>();
        if (melee != null) melee.enabled = true;
        var healer = GetComponent<HealerCombat>();
        if (healer != null) healer.enabled = true;
        var targeting = GetComponent<TargetingSystem>();
        if (targeting != null) targeting.enabled = true;
        var auto = GetComponent<AutoAttack>();
        // AutoAttack is only re-enabled here; the attack stopped on death is not restarted.
        if (auto != null) auto.enabled = true;
    }

    private void OnGUI()
    {
        if (!_dead) return;

        var rm = GetComponent<RoundManager>();
        // The banner is hidden when a RoundManager on this same object reports that the round has
        // ended.
        if (rm != null && rm.HasEnded) return;

        // The strip spans the full width, starts 12% down the screen (for example y = 129.6 on a
        // 1080-pixel-high screen) and is 28 pixels tall.
        GuiUtil.LabelOutlined(
            new Rect(0f, Screen.height * 0.12f, Screen.width, 28f),
            "YOU DIED — spectating until the round ends",
            18,
            TextAnchor.MiddleCenter,
            new Color(1f, 0.45f, 0.40f),
            Color.black);
    }
}
