/*
 * Checks the rating arithmetic through fixed worked cases: the expected score from two ratings,
 * the new rating after a win or a loss, and the change on its own.
 */
using Xunit;

/// <summary>The arena rating change after a round.</summary>
public class EloRatingTests
{
    [Fact]
    public void ExpectedScore_IsHalfForEqualRatings_AndAbout091ForA400PointLead()
    {
        Assert.Equal(0.5f, EloRating.ExpectedScore(1500, 1500), 3);
        Assert.Equal(0.909f, EloRating.ExpectedScore(1600, 1200), 3);
        Assert.Equal(0.091f, EloRating.ExpectedScore(1200, 1600), 3);
    }

    /// <summary>
    /// The cases fit K = 32 with rounding: equal ratings give 32 × 0.5 = 16, a 400-point favourite
    /// who wins gains 32 × 0.091 ≈ 3, and one who loses drops 29.
    /// </summary>
    [Theory]
    [InlineData(0, 0, true, 16)]
    [InlineData(0, 0, false, -16)]
    [InlineData(1600, 1200, true, 1603)]
    [InlineData(1200, 1600, true, 1229)]
    [InlineData(1600, 1200, false, 1571)]
    public void ApplyResult_MovesRatingByKTimesSurprise(int rating, int opponent, bool won, int expected)
    {
        Assert.Equal(expected, EloRating.ApplyResult(rating, opponent, won));
    }

    [Fact]
    public void Delta_IsTheChangeApplyResultMakes()
    {
        Assert.Equal(-29, EloRating.Delta(1600, 1200, false));
        Assert.Equal(16, EloRating.Delta(EloRating.StartRating, EloRating.AiOpponentRating, true));
    }
}
