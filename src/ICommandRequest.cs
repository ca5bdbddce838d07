namespace Fennelia.Networking
{
    /// <summary>
    /// Marks what a client sends to the server; the server validates it and builds responses.
    /// </summary>
    public interface ICommandRequest
    {
    }
}
