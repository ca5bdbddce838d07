using UnityEngine;

namespace Fennelia.Networking
{
    public static class EloRating
    {
        public enum MatchResult
        {
            Win, Tie, Loss
        }

        public const int Default = 1000;

        /// <summary>
        /// Calculate the new elo rating
        /// </summary>
        /// <param name="playerElo"></param>
        /// <param name="opponentElo"></param>
        /// <param name="result"></param>
        /// <returns>New elo rating</returns>
        public static int Calculate(int playerElo, int opponentElo, MatchResult result, int numPlayedGames)
        {
            float expectedScore = GetExpectedScore(playerElo, opponentElo);
            float matchResultScore = GetMatchResultScore(result);
            int kValue = GetKValue(numPlayedGames, playerElo);
            // Example: 1000 vs 1000 with a win and 20 games gives K 15 × (1 - 0.5) = 7.5, so the
            // new rating is 1008.
            float kFactor = kValue * (matchResultScore - expectedScore);

            // RoundToInt rounds halves to even, so 1007.5 becomes 1008 and 1008.5 would become
            // 1008.
            return Mathf.RoundToInt(playerElo + kFactor);
        }
        
        /// <summary>
        /// Get the probability of the game reaching a certain result. 
        /// 0 is surely loss, 1 is surely win, 0.5 is a tie
        /// https://en.wikipedia.org/wiki/Elo_rating_system#Mathematical_details
        /// </summary>
        /// <param name="playerElo"></param>
        /// <param name="opponentElo"></param>
        /// <returns></returns>
        private static float GetExpectedScore(int playerElo, int opponentElo)
        {
            // A 400 point gap gives expected scores of about 0.91 for the stronger player and 0.09
            // for the weaker.
            float eloDifference = (opponentElo - playerElo) / 400f;
            return 1f / (1 + Mathf.Pow(10f, eloDifference));
        }
        
        private static float GetMatchResultScore(MatchResult result)
        {
            switch (result)
            {
                case MatchResult.Win: return 1f;
                case MatchResult.Tie: return 0.5f;
                case MatchResult.Loss: return 0f;
                default: return 0f;
            }
        }
        
        /// <summary>
        /// Rules for calculating how quickly the playes elo is changeable
        /// https://lichess.org/blog/Vh2vwSgAACMAyCCm/the-new-glicko-2-algorithm
        /// </summary>
        /// <param name="numGamesPlayed"></param>
        /// <param name="eloScore"></param>
        /// <returns></returns>
        private static int GetKValue(int numGamesPlayed, int eloScore)
        {
            // The games count is checked before rating, so new players get K 25 at any rating.
            if (numGamesPlayed < 10)
            {
                return 25;    // The player is new. We don't know their skill yet. It changes a lot!
            }
            else if (eloScore <= Default)
            {
                return 15;    // Changes at a moderate pace. Players breaking away from novice
            }
            else
            {
                return 10;    // more average player
            }
        }
    }
}
