/*
 * Read-only view of a friend: user ID, online state and game.
 */
namespace Fennelia.Networking
{
    public interface IFriend
    {
        public string userId { get; }
        public bool isOnline { get; }
        public string game { get; }
    }
}
