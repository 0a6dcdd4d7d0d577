/*
 * Resets the GameObject it is attached to for a new round, or sends play back to the hub.
 * RestartRound first clears leftover spell projectiles and makes sure an arena exists and is
 * rebuilt, then moves the object to the spawn point, then resets its health, mana, crowd-control
 * and lockout state, death state, class loadout, the active combat kit, targeting and round state.
 * LeaveToHub only restores time, hides the scoreboard and hands off to SceneFlow. Instance always
 * points at the most recently awakened copy.
 */
using FishNet;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Hard reset — Play Again / New Game use this.</summary>
public class GameRestart : MonoBehaviour
{
    public static GameRestart Instance { get; private set; }

    [SerializeField] private Vector3 playerSpawn = new Vector3(0f, 0f, -10f);

    private void Awake()
    {
        Instance = this;

        // A serialized spawn height within 0.01 of 1 is forced to 0; for example y = 1.005 becomes
        // 0, while y = 1.2 is left unchanged.
        if (Mathf.Abs(playerSpawn.y - 1f) < 0.01f)
        {
            playerSpawn.y = 0f;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>Resets match state.</summary>
    public void RestartRound()
    {
        // Time goes back to normal speed before anything else runs, in case the round ended paused
        // or slowed.
        Time.timeScale = 1f;

        foreach (SpellProjectile projectile in FindObjectsByType<SpellProjectile>(FindObjectsSortMode.None))
        {
            if (projectile != null)
            {
                Destroy(projectile.gameObject);
            }
        }

        ArenaBuilder arena = FindAnyObjectByType<ArenaBuilder>();
        if (arena == null)
        {
            // If forcing creation still yields no ArenaBuilder, the rebuild below is skipped and
            // the rest of the reset still runs.
            ArenaBootstrap.ForceCreateArena();
            arena = FindAnyObjectByType<ArenaBuilder>();
        }

        if (arena != null)
        {
            arena.RebuildImmediate();
        }

        // A CharacterController that is enabled overrides direct transform writes, so it is
        // switched off around the teleport and switched back on afterward.
        CharacterController controller = GetComponent<CharacterController>();
        if (controller != null)
        {
            controller.enabled = false;
        }

        transform.SetPositionAndRotation(playerSpawn, Quaternion.identity);

        if (controller != null)
        {
            controller.enabled = true;
        }

        Health health = GetComponent<Health>();
        if (health != null)
        {
            health.ResurrectFull();
        }

        ManaResource mana = GetComponent<ManaResource>();
        if (mana != null)
        {
            mana.Refill();
        }

        CrowdControl cc = GetComponent<CrowdControl>();
        if (cc != null)
        {
            cc.Clear();
        }

        DiminishingReturns dr = GetComponent<DiminishingReturns>();
        if (dr != null)
        {
            dr.Clear();
        }

        SchoolLock schoolLock = GetComponent<SchoolLock>();
        if (schoolLock != null)
        {
            schoolLock.ClearAll();
        }

        PlayerMove move = GetComponent<PlayerMove>();
        if (move != null)
        {
            move.enabled = true;
        }

        // The death reset turns every combat kit back on, so it runs before the loadout picks the
        // class's own.
        PlayerDeath death = GetComponent<PlayerDeath>();
        if (death != null)
        {
            death.ResetForNewRound();
        }

        ClassLoadout loadout = GetComponent<ClassLoadout>();
        GameSession session = GameSession.Ensure();
        if (loadout != null)
        {
            loadout.Apply(session.SelectedClass, arenaMode: true);
        }

        DpsCombat dps = GetComponent<DpsCombat>();
        // This runs after the loadout, so only the combat kit the class actually left enabled gets
        // its state reset.
        if (dps != null && dps.enabled)
        {
            dps.ResetCombatState();
        }

        HealerCombat healer = GetComponent<HealerCombat>();
        if (healer != null && healer.enabled)
        {
            healer.ResetCombatState();
        }

        TargetingSystem targeting = GetComponent<TargetingSystem>();
        if (targeting != null)
        {
            targeting.enabled = true;
            targeting.ClearTarget();
        }

        RoundManager round = GetComponent<RoundManager>();
        if (round != null)
        {
            round.ResetForNewRound();
        }

        // The cursor is unlocked and shown last, whatever earlier steps set it to.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void LeaveToHub()
    {
        Time.timeScale = 1f;
        MatchScoreboardUI.Hide();
        SceneFlow.LeaveArena();
    }
}
