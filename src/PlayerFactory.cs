/*
 * Builds a player object from code. It adds a CharacterController capsule, movement, health,
 * stats, team membership, crowd-control, targeting and visual components, then applies the class
 * loadout. Finally it gives the main camera a ThirdPersonCamera if it lacks one.
 */
using UnityEngine;

/// <summary>
/// Builds a playable unit procedurally (CharacterController plus gameplay components).
/// </summary>
public static class PlayerFactory
{
    public static GameObject Create(Vector3 position, PlayerClass playerClass, bool arenaMode)
    {
        var go = new GameObject("Player");
        go.transform.position = position;

        var controller = go.AddComponent<CharacterController>();
        // A height of 1.8 with center 0.9 puts the capsule's bottom at the object's origin, so the
        // position is at the feet. PlayerMove's Awake sets the same values again.
        controller.height = 1.8f;
        controller.radius = 0.4f;
        controller.center = new Vector3(0f, 0.9f, 0f);
        controller.skinWidth = 0.08f;
        controller.minMoveDistance = 0f;
        controller.stepOffset = 0.35f;
        UnitGhostCollision.Apply(go);

        // Added after the CharacterController, so its RequireComponent is already met.
        go.AddComponent<PlayerMove>();

        var health = go.AddComponent<Health>();
        health.SetMaxHp(100f, true);
        // The object stays in the scene when its health reaches zero.
        health.SetDestroyOnDeath(false);

        go.AddComponent<CombatPresence>();
        go.AddComponent<CharacterStats>();
        go.AddComponent<ManaResource>();

        var team = go.AddComponent<TeamMember>();
        team.team = TeamId.Ally;
        team.role = PlayerClassInfo.ToRole(playerClass);
        team.displayName = "You";

        go.AddComponent<SchoolLock>();
        go.AddComponent<CrowdControl>();
        go.AddComponent<DiminishingReturns>();
        go.AddComponent<CcVisualEffects>();
        go.AddComponent<TargetingSystem>();
        go.AddComponent<UnitVisual>();
        go.AddComponent<UnitAnimDriver>();
        go.AddComponent<OptionsMenu>();

        var loadout = go.AddComponent<ClassLoadout>();
        // Runs after all the other components have been added.
        loadout.Apply(playerClass, arenaMode);

        var cam = Camera.main;
        // Checking first keeps the camera from getting a second ThirdPersonCamera when more than
        // one player is created.
        if (cam != null && cam.GetComponent<ThirdPersonCamera>() == null)
            cam.gameObject.AddComponent<ThirdPersonCamera>();

        return go;
    }
}
