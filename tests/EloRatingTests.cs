/*
 * Pins EloRating.Calculate to worked cases: two players rated 1000 expect 0.5 each, so a win with
 * K 15 gives 1000 + 7.5; a tie at 1400 against 1000 gives 10 × (0.5 − 0.91) = −4.1, which rounds
 * to 1396.
 */
using Fennelia.Networking;
using Xunit;

namespace LavaNet.Tests
{
    public class EloRatingTests
    {
        [Theory]
        [InlineData(1000, 1000, EloRating.MatchResult.Win, 20, 1008)]   // K 15, 1007.5 rounds to even
        [InlineData(1000, 1000, EloRating.MatchResult.Loss, 3, 988)]    // new player: K 25, 987.5
        [InlineData(1400, 1000, EloRating.MatchResult.Tie, 20, 1396)]   // above the default: K 10, expected 0.91
        public void Calculate_MovesTheRatingByKTimesTheSurprise(int player, int opponent, EloRating.MatchResult result, int games, int expected)
        {
            Assert.Equal(expected, EloRating.Calculate(player, opponent, result, games));
        }
    }
}
