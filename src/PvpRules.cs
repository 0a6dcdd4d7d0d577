/*
 * Decides whether one object may damage or target another by checking rules in a fixed order,
 * where the first rule that applies gives the answer. Town NPCs decide for themselves, arena
 * enemies are always valid, and two networked players may fight if they are in a mutual duel or
 * are of different factions with both outside hub safe zones. Targeting follows the same path but
 * is looser: it skips the team and death checks and also accepts a duel that is still in
 * countdown.
 */
using UnityEngine;

/// <summary>
/// Faction PvP and duel rules: who may damage or target whom.
/// </summary>
public static class PvpRules
{
    public static bool CanDamage(GameObject attacker, Health target)
    {
        if (attacker == null || target == null || target.IsDead) return false;
        if (attacker == target.gameObject) return false;

        var npc = target.GetComponent<HubTownNpc>();
        // The NPC's answer overrides all later checks, including the team check.
        if (npc != null)
            return npc.IsHostileTo(attacker);

        // Arena enemies are accepted before the team check, so sharing a team does not protect
        // them.
        if (TargetingSystem.IsArenaEnemy(target))
            return true;

        // Members of the same team never damage each other.
        var attackerTeam = attacker.GetComponent<TeamMember>();
        var targetTeam = target.GetComponent<TeamMember>();
        if (attackerTeam != null && targetTeam != null && attackerTeam.team == targetTeam.team)
            return false;

        var attackerNet = attacker.GetComponent<NetworkPlayerController>();
        var targetNet = target.GetComponent<NetworkPlayerController>();
        // Any pair not settled above needs network controllers on both sides; other pairs cannot
        // damage each other.
        if (attackerNet == null || targetNet == null)
            return false;

        // Only the attacker's duel state must be Active; AreDuelOpponents already requires both
        // sides to be in some duel state.
        if (AreDuelOpponents(attackerNet, targetNet) &&
            attackerNet.DuelState == PlayerDuel.DuelState.Active)
            return true;

        // For example, two players of different factions may fight in open ground, but not once
        // either stands inside any safe zone.
        if (!FactionRules.SameFaction(attackerNet.Faction, targetNet.Faction) &&
            !HubSafeZone.IsInsideAny(attackerNet.transform.position) &&
            !HubSafeZone.IsInsideAny(targetNet.transform.position))
            return true;

        return false;
    }

    public static bool AreHostileForTargeting(GameObject viewer, Health target)
    {
        if (target == null) return false;

        var npc = target.GetComponent<HubTownNpc>();
        if (npc != null)
            return npc.IsHostileTo(viewer);

        if (TargetingSystem.IsArenaEnemy(target))
            return true;

        var viewerNet = viewer != null ? viewer.GetComponent<NetworkPlayerController>() : null;
        var targetNet = target.GetComponent<NetworkPlayerController>();
        // This check also stops a player from targeting itself.
        if (viewerNet == null || targetNet == null || viewerNet == targetNet)
            return false;

        if (AreDuelOpponents(viewerNet, targetNet))
        {
            // Countdown counts here but not in CanDamage, so duel opponents can target each other
            // before damage is allowed.
            if (viewerNet.DuelState == PlayerDuel.DuelState.Active ||
                viewerNet.DuelState == PlayerDuel.DuelState.Countdown)
                return true;
        }

        if (!FactionRules.SameFaction(viewerNet.Faction, targetNet.Faction) &&
            !HubSafeZone.IsInsideAny(viewerNet.transform.position) &&
            !HubSafeZone.IsInsideAny(targetNet.transform.position))
            return true;

        return false;
    }

    public static bool AreDuelOpponents(NetworkPlayerController a, NetworkPlayerController b)
    {
        // Players without an owner cannot be matched, because the check compares owner client ids.
        if (a == null || b == null || a.Owner == null || b.Owner == null)
            return false;
        // The pairing must be mutual: each side's stored opponent id must equal the other side's
        // owner client id.
        if (a.DuelOpponentClientId != b.Owner.ClientId ||
            b.DuelOpponentClientId != a.Owner.ClientId)
            return false;
        return a.DuelState != PlayerDuel.DuelState.None &&
               b.DuelState != PlayerDuel.DuelState.None;
    }
}
