/*
 * Maps between races and the two factions, with Orc alone on Dusk and every other race on Dawn.
 * Normalize and ClampRaceToFaction use these maps to keep a race and faction pair consistent.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Human = Dawn, Orc = Dusk.
/// </summary>
public static class FactionRules
{
    public static RaceId DefaultRace(FactionId faction)
    {
        return faction == FactionId.Dusk ? RaceId.Orc : RaceId.Human;
    }

    public static FactionId FactionOf(RaceId race)
    {
        switch (race)
        {
            // Any race other than Orc maps to Dawn, including races missing from Dawn's allowed
            // list.
            case RaceId.Orc: return FactionId.Dusk;
            default: return FactionId.Dawn;
        }
    }

    public static FactionId Opposite(FactionId faction)
    {
        // Anything that isn't Dawn maps to Dawn.
        return faction == FactionId.Dawn ? FactionId.Dusk : FactionId.Dawn;
    }

    public static string DisplayName(FactionId faction)
    {
        switch (faction)
        {
            case FactionId.Dusk: return "Dusk";
            default: return "Dawn";
        }
    }

    public static IReadOnlyList<RaceId> RacesFor(FactionId faction)
    {
        switch (faction)
        {
            case FactionId.Dusk:
                // A new one-element array is returned on each call.
                return new[] { RaceId.Orc };
            default:
                return new[] { RaceId.Human };
        }
    }

    public static bool IsRaceAllowed(RaceId race, FactionId faction)
    {
        var list = RacesFor(faction);
        for (int i = 0; i < list.Count; i++)
            if (list[i] == race)
                return true;
        return false;
    }

    public static RaceId ClampRaceToFaction(RaceId race, FactionId faction)
    {
        // Example: Human under Dusk isn't allowed, so it becomes Orc.
        return IsRaceAllowed(race, faction) ? race : DefaultRace(faction);
    }

    /// <summary>Keep faction and race aligned. Race wins by default.</summary>
    public static void Normalize(ref RaceId race, ref FactionId faction, bool raceWins = true)
    {
        // When race wins, the faction is derived from the race; otherwise the race is clamped to
        // the faction's list.
        if (raceWins)
        {
            faction = FactionOf(race);
            return;
        }

        race = ClampRaceToFaction(race, faction);
    }

    public static RaceId PickRaceForTeam(FactionId faction, int salt = 0)
    {
        var races = RacesFor(faction);
        if (races == null || races.Count == 0)
            return DefaultRace(faction);
        // Abs makes negative salts pick the same index as positive ones; with one race per faction
        // the result is always index 0.
        int idx = Mathf.Abs(salt) % races.Count;
        return races[idx];
    }

    public static bool SameFaction(FactionId a, FactionId b) => a == b;
}
