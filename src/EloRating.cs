/*
 * Computes Elo expected scores and rating updates. ApplyResult scales the gap between the actual
 * result and the expected score by KFactor, and Delta returns only the change.
 */
using UnityEngine;

/// <summary>Simple 1v1 Elo math.</summary>
public static class EloRating
{
    public const int StartRating = 0;
    public const int KFactor = 32;
    public const int AiOpponentRating = 0;

    public static float ExpectedScore(int ratingA, int ratingB)
    {
        return 1f / (1f + Mathf.Pow(10f, (ratingB - ratingA) / 400f));
    }

    public static int ApplyResult(int rating, int opponentRating, bool won)
    {
        float expected = ExpectedScore(rating, opponentRating);
        float score = won ? 1f : 0f;
        // Equal ratings give an expected score of 0.5, so a win adds round(32 × 0.5) = 16 and a
        // loss subtracts 16.
        int delta = Mathf.RoundToInt(KFactor * (score - expected));
        return rating + delta;
    }

    public static int Delta(int rating, int opponentRating, bool won)
    {
        return ApplyResult(rating, opponentRating, won) - rating;
    }
}
