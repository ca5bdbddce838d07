/*
 * Chooses whether a client processes every server response or only sync commands.
 */
namespace Fennelia.Networking.Commands
{
    public enum CommandProcessingMode
    {
        AllowAllCommands,
        AllowOnlySyncCommands,
    }
}
