namespace Fennelia.Networking
{
    /// <summary>
    /// Marks a command: a class whose nested types are its request, validator, builder, response
    /// and executor.
    /// </summary>
    public interface ICommandContainer
    {
    }
}
