namespace Fennelia.Networking
{
    /// <summary>
    /// <see cref="ICommandResponse">Response</see> implementing this interface can provide debug information of the command
    /// being sent for logging purposes.
    /// </summary>
    public interface IDebuggableCommandResponse : ICommandResponse
    {
        string GetDebugInfo();
    }
}
