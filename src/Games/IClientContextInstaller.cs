namespace Fennelia.Networking.Games
{
    /// <summary>
    /// Bound by the game to add its own bindings to every new client context.
    /// </summary>
    public interface IClientContextInstaller : Containment.IContextInstaller
    {
    }
}
