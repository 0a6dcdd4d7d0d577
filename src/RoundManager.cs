/*
 * Each frame after a short start delay, counts living members on each side and ends the round once
 * when a side that has been seen alive drops to zero. Ending the round freezes combat, applies a
 * rating change to the active character's roster slot and shows the scoreboard. ResetForNewRound
 * clears the end latch and the seen flags, restarts the delay, hides the scoreboard and resets the
 * combat log and stat trackers. The delay is measured in unscaled time, so it still runs out while
 * the time scale is zero.
 */
using UnityEngine;

/// <summary>
/// Ends the round when one side is eliminated and shows the match scoreboard.
/// </summary>
public class RoundManager : MonoBehaviour
{
    /// <summary>
    /// Latch that lets EndRound do its work once per round; only ResetForNewRound clears it.
    /// </summary>
    private bool _ended;
    public bool HasEnded => _ended;

    /// <summary>
    /// A side can only lose after it has been counted alive at least once, so a side that has not
    /// spawned yet does not end the round.
    /// </summary>
    private bool _sawEnemy;
    private bool _sawAlly;
    private float _startTime;
    /// <summary>
    /// Seconds after Awake or a reset during which Update checks nothing.
    /// </summary>
    private float _startGrace = 0.75f;

    private void Awake()
    {
        _startTime = Time.unscaledTime;
        RoundCombatLog.Clear();
    }

    private void Update()
    {
        if (_ended)
            return;

        // Example: if the start is at 10.0 s, checks begin at 10.75 s.
        if (Time.unscaledTime < _startTime + _startGrace)
            return;

        int enemiesAlive = CountAlive(enemies: true);
        int alliesAlive = CountAlive(enemies: false);

        if (enemiesAlive > 0)
            _sawEnemy = true;
        if (alliesAlive > 0)
            _sawAlly = true;

        // Enemies are tested first, so if both sides reach zero on the same frame the round counts
        // as a win.
        if (_sawEnemy && enemiesAlive == 0)
        {
            EndRound(won: true);
            return;
        }

        if (_sawAlly && alliesAlive == 0)
        {
            EndRound(won: false);
        }
    }

    private static int CountAlive(bool enemies)
    {
        int alive = 0;
        // Inactive objects are left out, and a member without a Health component never counts as
        // alive.
        TeamMember[] members = Object.FindObjectsByType<TeamMember>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < members.Length; i++)
        {
            TeamMember member = members[i];
            if (member == null)
                continue;

            // A member with neither flag set is counted on neither side.
            bool onSide = enemies ? member.IsEnemy : member.IsAlly;
            if (!onSide)
                continue;

            Health health = member.GetComponent<Health>();
            if (health != null && !health.IsDead)
                alive++;
        }

        return alive;
    }

    public void EndRound(bool won)
    {
        if (_ended)
            return;

        _ended = true;
        FreezeCombatants();

        int oldElo = 0;
        int newElo = 0;
        // Without an active slot, both ratings stay 0 and the scoreboard shows zeros.
        CharacterSlotData slot = CharacterRoster.Find(GameSession.Ensure().ActiveCharacterId);
        if (slot != null)
        {
            oldElo = slot.elo;
            // The new rating is computed against the fixed AI opponent rating.
            newElo = EloRating.ApplyResult(slot.elo, EloRating.AiOpponentRating, won);
            slot.elo = newElo;
            CharacterRoster.UpdateSlot(slot);
        }

        Debug.Log(won ? "[Arena] Round won — opening scoreboard." : "[Arena] Round lost — opening scoreboard.");
        MatchScoreboardUI.Show(won, oldElo, newElo);
    }

    /// <summary>
    /// The player-side components are looked up only on this object, while EnemyAI and HealerAI are
    /// disabled on every active instance in the scene.
    /// </summary>
    private void FreezeCombatants()
    {
        PlayerMove move = GetComponent<PlayerMove>();
        if (move != null)
            move.enabled = false;

        DpsCombat dps = GetComponent<DpsCombat>();
        if (dps != null)
            dps.enabled = false;

        MeleeCombat melee = GetComponent<MeleeCombat>();
        if (melee != null)
            melee.enabled = false;

        HealerCombat healer = GetComponent<HealerCombat>();
        if (healer != null)
            healer.enabled = false;

        TargetingSystem targeting = GetComponent<TargetingSystem>();
        if (targeting != null)
            targeting.enabled = false;

        AutoAttack autoAttack = GetComponent<AutoAttack>();
        if (autoAttack != null)
            autoAttack.enabled = false;

        EnemyAI[] enemies = Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None);
        for (int i = 0; i < enemies.Length; i++)
        {
            enemies[i].enabled = false;
        }

        HealerAI[] healers = Object.FindObjectsByType<HealerAI>(FindObjectsSortMode.None);
        for (int i = 0; i < healers.Length; i++)
        {
            healers[i].enabled = false;
        }
    }

    public void ResetForNewRound()
    {
        _ended = false;
        _sawEnemy = false;
        _sawAlly = false;
        _startTime = Time.unscaledTime;
        MatchScoreboardUI.Hide();
        RoundCombatLog.Clear();
        // Restores normal speed; the start delay uses unscaled time either way.
        Time.timeScale = 1f;

        CombatStatsTracker[] trackers = Object.FindObjectsByType<CombatStatsTracker>(FindObjectsSortMode.None);
        for (int i = 0; i < trackers.Length; i++)
            trackers[i].ResetRound();
    }

    private void OnGUI()
    {
    }
}
