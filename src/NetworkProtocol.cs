/*
 * Transport protocol choice between TCP and UDP.
 */
namespace Fennelia.Networking
{
    public enum NetworkProtocol
	{
		TCP,
		UDP,
	}
}
