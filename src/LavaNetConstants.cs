/*
 * Fixed caps for players and teams.
 */
namespace Fennelia.Networking
{
    public static class LavaNetConstants
    {
        public const int MAX_PLAYERS = 32;
        /// <summary>
        /// Derived from the player cap: 32 / 4 = 8 teams.
        /// </summary>
        public const int MAX_TEAMS = MAX_PLAYERS / 4;
    }
}
