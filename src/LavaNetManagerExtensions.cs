/*
 * Reports true only when connected, in the desired region and in the named lobby. The checks
 * short-circuit in that order.
 */
namespace Fennelia.Networking
{
    public static class LavaNetManagerExtensions
    {
        public static bool IsConnectedAndIsInLobby(this ILavaNetManager lavaNetManager, NetworkRegion desiredRegion, string lobbyName)
        {
            return lavaNetManager.isConnected && lavaNetManager.currentRegion == desiredRegion && 
                   lavaNetManager.isInLobby && lavaNetManager.currentLobby == lobbyName;
        }
    }
}
