/*
 * Error codes for network operations. The first value, at zero, means no error occurred; the rest
 * cover connection, message, property, game creation, joining and leaving failures.
 */
namespace Fennelia.Networking
{
    public enum NetworkError
	{
		Succcess, // No error occurred.
		Unknown,
		NotConnected,
		InvalidOperation,
		OperationAlreadyInProgress,
		WrongHost,
		WrongConnection,
		WrongChannel,
		NoResources,
		BadMessage,
		Timeout,
		MessageToLong,
		WrongOperation,
		VersionMismatch,
		CRCMismatch,
		DNSFailure,
		UsageError,
		UnableToSendMessage,
		UnknownProperty,
		FailedToUploadProperties,
		FailedToCreateGame,
		FailedToJoinGame,
		FailedToJoinBecauseOfApplicationVersionMismatch,
		UnableToLeaveGame,
		AlreadyConnected,
		GameIsFull,
		GameIsClosed,
		GameDoesNotExist,
		UnknownGame,
	}
}
