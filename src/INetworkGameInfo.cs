/*
 * Read-only summary of a listed game, mirroring the identity and settings fields of a joined game
 * without its players or transports.
 */
namespace Fennelia.Networking
{
    public interface INetworkGameInfo
    {
        string GameId { get; }
        string GameName { get; }
        string PlatformName { get; }
        byte GameType { get; }
        byte CrossplayRealm { get; }
        int PlayerCount { get; }
        bool IsVisible { get; }
        bool IsInviteOnly { get; }
        bool IsOpen { get; }
        int MaxPlayers { get; }
        string ApplicationVersion { get; }
    }
}
