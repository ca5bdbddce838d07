namespace Fennelia.Networking
{
    /// <summary>
    /// Marks a command whose responses still run while the client allows only sync commands.
    /// </summary>
    public interface ISyncCommandContainer : ICommandContainer
    {
    }
}
