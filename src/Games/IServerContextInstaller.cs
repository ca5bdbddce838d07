namespace Fennelia.Networking.Games
{
    /// <summary>
    /// Bound by the game to add its own bindings to every new server context.
    /// </summary>
    public interface IServerContextInstaller : Containment.IContextInstaller
    {
    }
}
