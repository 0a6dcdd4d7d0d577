/*
 * Lets the local player choose a current target by left-clicking, cycling with the cycle key, or
 * clearing with X, and keeps a separate focus target. A click is resolved in three stages: in hub
 * mode, the nearest other player on screen; then the nearest valid hit along a physics ray; then
 * the nearest valid TeamMember within a pixel radius of the cursor. Cycling rebuilds a name-sorted
 * list on each press and steps on from the current target's place in it. Every selection goes
 * through IsValidTarget. Each frame, dead targets are dropped unless they are training dummies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class TargetingSystem : MonoBehaviour
{
    /// <summary>
    /// World-space length of the click raycast; anything farther falls through to the screen-radius
    /// pick.
    /// </summary>
    [SerializeField] private float clickRange = 80f;
    /// <summary>
    /// Pixel radius for the fallback pick when the raycast finds nothing selectable.
    /// </summary>
    [SerializeField] private float softClickPixels = 55f;

    /// <summary>Screen radius used to pick nearby players in the hub.</summary>
    [SerializeField] private float hubSoftClickPixels = 110f;

    [SerializeField] private Key cycleKey = Key.Tab;

    private ThirdPersonCamera _camera;
    private NetworkPlayerController _netSelf;
    /// <summary>
    /// Rebuilt on each cycle press, and by SetTarget only when empty, so between presses it can
    /// hold stale entries.
    /// </summary>
    private readonly List<Health> _cycleList = new List<Health>();
    /// <summary>
    /// -1 means no position; SetTarget can also leave it at -1 for a target that is missing from
    /// the list.
    /// </summary>
    private int _cycleIndex = -1;

    public Health CurrentTarget { get; private set; }

    /// <summary>Focus target: selecting a different current target does not change this.</summary>
    public Health FocusTarget { get; private set; }

    /// <summary>Healers cycle through every valid target (party and enemies), sorted by name, stable.</summary>
    private bool DualCycleMode
    {
        // Checked in order: an enabled HealerCombat, then the loadout's class, then the session's
        // selected class. It is evaluated on every access, so the list rebuild re-queries it for
        // each unit.
        get
        {
            HealerCombat heal = GetComponent<HealerCombat>();
            if (heal != null && heal.enabled) return true;
            ClassLoadout loadout = GetComponent<ClassLoadout>();
            if (loadout != null && PlayerClassInfo.IsHealerRole(loadout.CurrentClass)) return true;
            var session = GameSession.Instance;
            return session != null && PlayerClassInfo.IsHealerRole(session.SelectedClass);
        }
    }

    private bool HubSocialMode
    {
        get
        {
            // Re-fetched lazily, so any object carrying a NetworkPlayerController counts as being
            // in the hub.
            if (_netSelf == null) _netSelf = GetComponent<NetworkPlayerController>();
            return _netSelf != null;
        }
    }

    private void Awake()
    {
        // Either lookup may come back null; the camera is retried in Update.
        _camera = FindAnyObjectByType<ThirdPersonCamera>();
        _netSelf = GetComponent<NetworkPlayerController>();
    }

    private void Update()
    {
        if (PlayerSocialUI.BlocksWorldInput) return;
        // Network copies of other players return here, so only the owning instance reacts to
        // input.
        if (_netSelf != null && !_netSelf.IsOwner) return;

        // Runs before the key handling, so cycling starts from a target that is still alive.
        CleanupDeadTarget();

        Keyboard kb = Keyboard.current;
        Mouse mouse = Mouse.current;

        if (kb != null && kb[cycleKey].wasPressedThisFrame)
            CycleTarget();

        if (kb != null && kb.xKey.wasPressedThisFrame)
            ClearTarget();

        if (_camera == null) _camera = FindAnyObjectByType<ThirdPersonCamera>();

        // Tab and X still work while the right mouse button orbits the camera, but left clicks are
        // ignored.
        if (_camera != null && _camera.IsLooking) return;

        if (mouse != null && mouse.leftButton.wasPressedThisFrame)
        {
            Vector2 mousePos = mouse.position.ReadValue();
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return;

            // Flips y into GUI coordinates, where the origin is the top-left rather than the
            // bottom-left of the screen.
            Vector2 guiPos = new Vector2(mousePos.x, Screen.height - mousePos.y);
            if (UnitFramesUI.Instance != null && UnitFramesUI.Instance.HitTestGuiPoint(guiPos))
                return;

            TryClickSelect(mousePos);
        }
    }

    private void TryClickSelect(Vector2 mousePos)
    {
        Camera cam = Camera.main;
        if (cam == null) return;

        if (HubSocialMode)
        {
            Health hubPlayer = FindHubPlayerNearScreen(cam, mousePos, hubSoftClickPixels);
            if (hubPlayer != null)
            {
                SetTarget(hubPlayer);
                return;
            }
        }

        Ray ray = cam.ScreenPointToRay(mousePos);
        // Includes trigger colliders and every layer. RaycastAll returns hits in no particular
        // order, hence the sort by distance.
        RaycastHit[] hits = Physics.RaycastAll(ray, clickRange, ~0, QueryTriggerInteraction.Collide);
        if (hits.Length > 1)
        {
            System.Array.Sort(hits, delegate(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
        }

        for (int i = 0; i < hits.Length; i++)
        {
            // Looks in the parent chain so that child colliders, such as a dummy's ClickVolume,
            // resolve to the unit's Health.
            Health h = hits[i].collider.GetComponentInParent<Health>();
            if (h == null || h.IsDead || h.gameObject == gameObject) continue;
            if (!IsValidTarget(h)) continue;
            SetTarget(h);
            return;
        }

        // Reached only when no hit along the ray yields a valid unit other than this one.
        Health soft = FindUnitNearScreenPoint(cam, mousePos, softClickPixels);
        if (soft != null)
            SetTarget(soft);
    }

    /// <summary>
    /// Tries points at 1, 0.2 and 1.6 units above each player's root. The first point that beats
    /// the running best claims the player, and the best distance keeps shrinking across players, so
    /// the closest on screen wins.
    /// </summary>
    private Health FindHubPlayerNearScreen(Camera cam, Vector2 screenPos, float maxPixels)
    {
        Health best = null;
        float bestScreenDist = maxPixels;
        NetworkPlayerController[] players = FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < players.Length; i++)
        {
            NetworkPlayerController np = players[i];
            if (np == null || np.gameObject == gameObject) continue;
            if (_netSelf != null && np == _netSelf) continue;
            Health h = np.GetComponent<Health>();
            if (h == null || h.IsDead || !IsValidTarget(h)) continue;

            if (TryScreenDistance(cam, np.transform.position + Vector3.up * 1f, screenPos, ref bestScreenDist))
                best = h;
            else if (TryScreenDistance(cam, np.transform.position + Vector3.up * 0.2f, screenPos, ref bestScreenDist))
                best = h;
            else if (TryScreenDistance(cam, np.transform.position + Vector3.up * 1.6f, screenPos, ref bestScreenDist))
                best = h;
        }

        return best;
    }

    /// <summary>
    /// Rejects points behind or almost on the camera plane, and any point not strictly closer than
    /// bestDist, which it lowers on success. Example: with bestDist 110, d = 40 returns true and
    /// sets bestDist to 40; a later d = 40 returns false.
    /// </summary>
    private static bool TryScreenDistance(Camera cam, Vector3 world, Vector2 screenPos, ref float bestDist)
    {
        Vector3 sp = cam.WorldToScreenPoint(world);
        if (sp.z < 0.1f) return false;
        float d = Vector2.Distance(screenPos, new Vector2(sp.x, sp.y));
        if (d >= bestDist) return false;
        bestDist = d;
        return true;
    }

    private Health FindUnitNearScreenPoint(Camera cam, Vector2 screenPos, float maxPixels)
    {
        Health best = null;
        float bestScreenDist = maxPixels;

        TeamMember[] members = FindObjectsByType<TeamMember>(FindObjectsSortMode.None);
        for (int i = 0; i < members.Length; i++)
        {
            Health h = members[i].GetComponent<Health>();
            if (h == null || h.IsDead || h.gameObject == gameObject) continue;
            if (!IsValidTarget(h)) continue;

            // Aims at 0.9 of the unit's height, as passed to LineOfSight.AimPosition.
            Vector3 aim = LineOfSight.AimPosition(members[i].transform, 0.9f);
            Vector3 sp = cam.WorldToScreenPoint(aim);
            if (sp.z < 0.1f) continue;
            float dist = Vector2.Distance(screenPos, new Vector2(sp.x, sp.y));
            if (dist < bestScreenDist)
            {
                bestScreenDist = dist;
                best = h;
            }
        }

        return best;
    }

    /// <summary>
    /// Example: list [A, B, C] with B current gives (1 + 1) % 3 = 2, so C; C wraps to A; a target
    /// missing from the list restarts at A.
    /// </summary>
    public void CycleTarget()
    {
        RebuildCycleListStable();
        if (_cycleList.Count == 0)
        {
            ClearTarget();
            return;
        }

        if (CurrentTarget == null)
            _cycleIndex = 0;
        else
        {
            int i = _cycleList.IndexOf(CurrentTarget);
            _cycleIndex = i < 0 ? 0 : (i + 1) % _cycleList.Count;
        }

        SetTarget(_cycleList[_cycleIndex]);
    }

    private void RebuildCycleListStable()
    {
        _cycleList.Clear();
        TeamMember[] members = FindObjectsByType<TeamMember>(FindObjectsSortMode.None);
        for (int i = 0; i < members.Length; i++)
        {
            Health h = members[i].GetComponent<Health>();
            if (h == null || h.IsDead || h.gameObject == gameObject) continue;

            // Healers cycle through every valid target; other players cycle through hostiles only.
            if (DualCycleMode)
            {
                if (!IsValidTarget(h)) continue;
            }
            else
            {
                if (!IsHostileTo(gameObject, h)) continue;
            }

            _cycleList.Add(h);
        }

        // Ordinal comparison of display names; ties fall back to GetEntityId so that equal names
        // keep the same order between presses.
        _cycleList.Sort(delegate(Health a, Health b)
        {
            string na = NameOf(a);
            string nb = NameOf(b);
            int c = string.CompareOrdinal(na, nb);
            if (c != 0) return c;
            return a.GetEntityId().CompareTo(b.GetEntityId());
        });
    }

    private static string NameOf(Health h)
    {
        TeamMember tm = h.GetComponent<TeamMember>();
        if (tm != null && !string.IsNullOrEmpty(tm.displayName)) return tm.displayName;
        return h.name;
    }

    public void SetTarget(Health health)
    {
        // An invalid non-null target is rejected silently and the previous target stays. Null
        // clears the target but leaves _cycleIndex unchanged.
        if (health != null && !IsValidTarget(health)) return;
        CurrentTarget = health;
        if (health != null)
        {
            if (_cycleList.Count == 0)
                RebuildCycleListStable();
            _cycleIndex = _cycleList.IndexOf(health);
        }
    }

    public void ClearTarget()
    {
        CurrentTarget = null;
        _cycleIndex = -1;
    }

    public void SetFocus(Health health)
    {
        // Unlike SetTarget, this does no validity check; it only refuses dead units.
        if (health != null && health.IsDead) health = null;
        FocusTarget = health;
    }

    public void ClearFocus()
    {
        FocusTarget = null;
    }

    public void FocusCurrentTarget()
    {
        if (CurrentTarget != null && !CurrentTarget.IsDead)
            FocusTarget = CurrentTarget;
    }

    private void CleanupDeadTarget()
    {
        // Dummies are exempt because they resurrect, so the selection survives their respawn.
        if (CurrentTarget != null && CurrentTarget.IsDead &&
            CurrentTarget.GetComponent<TrainingDummy>() == null)
            ClearTarget();

        if (FocusTarget != null && FocusTarget.IsDead &&
            FocusTarget.GetComponent<TrainingDummy>() == null)
            ClearFocus();
    }

    private bool IsValidTarget(Health health)
    {
        if (health == null) return false;
        if (HubSocialMode)
        {
            NetworkPlayerController hubPeer = health.GetComponent<NetworkPlayerController>();
            // The unit's own object is excluded; any other networked player is a valid target.
            if (hubPeer != null && hubPeer != GetComponent<NetworkPlayerController>()) return true;
            if (health.GetComponent<TrainingDummy>() != null) return true;
            if (health.GetComponent<HubTownNpc>() != null) return true;
            return IsEnemyUnit(health) || IsFriendlyUnit(health);
        }

        // Outside the hub: allies, including this unit itself, plus anything hostile.
        return IsFriendlyUnit(health) || IsHostileTo(gameObject, health);
    }

    /// <summary>True for units on this unit's team, or this unit itself when teams are missing.</summary>
    private bool IsFriendlyUnit(Health health)
    {
        if (health == null) return false;
        TeamMember me = GetComponent<TeamMember>();
        TeamMember them = health.GetComponent<TeamMember>();
        if (me != null && them != null)
            return them.team == me.team;
        // If either side lacks a TeamMember, only this unit itself counts as friendly.
        return health.gameObject == gameObject;
    }

    /// <summary>
    /// Enemy-team TeamMember, or an EnemyAI when the unit has no TeamMember.
    /// </summary>
    public static bool IsArenaEnemy(Health health)
    {
        if (health == null) return false;
        TeamMember tm = health.GetComponent<TeamMember>();
        // The TeamMember team decides, even if an EnemyAI is also present.
        if (tm != null) return tm.IsEnemy;
        return health.GetComponent<EnemyAI>() != null;
    }

    /// <summary>Any selectable enemy on the arena enemy team.</summary>
    public static bool IsEnemyUnit(Health health)
    {
        return IsArenaEnemy(health);
    }

    /// <summary>
    /// Arena enemies, and players hostile under the PvP rules.
    /// </summary>
    public static bool IsHostileTo(GameObject attacker, Health health)
    {
        if (health == null) return false;
        if (IsArenaEnemy(health)) return true;
        // Units that are not arena enemies are left to the PvP rules.
        return PvpRules.AreHostileForTargeting(attacker, health);
    }
}
