namespace Fennelia.Networking
{
    /// <summary>
    /// <see cref="ICommandRequest">Requests</see> implementing this interface can provide debug information of the command
    /// being sent for logging purposes. 
    /// </summary>
    public interface IDebuggableCommandRequest : ICommandRequest
    {
        /// <summary>
        /// The string returned can be of  any length, but should be concise yet conveying all necessary information for what
        /// the request was used for.
        /// </summary>
        string GetDebugInfo();
    }
}
