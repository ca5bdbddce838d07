/*
 * A connected player's client ID, name and addons value, read-only.
 */
namespace Fennelia.Networking
{
    public interface IPlayer
    {
        int ClientID { get; }
        string Name { get; }
        int Addons { get; }
    }
}
