namespace Fennelia.Networking
{
    /// <summary>
    /// Marks what the server sends back to clients and runs through an executor.
    /// </summary>
    public interface ICommandResponse
    {
    }
}
