using System;
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking.Commands
{
	/// <summary>
	/// Because some platforms can't serialize polymorphic types, this interface is responsible for handling the serialization and deserialization for commands.
	/// 
	/// A command consists of 3 parts, <b>requests</b>, <b>responses</b> and (optional) <b>validators</b>.
	/// 
	/// Normally the client sends a <see cref="ICommandRequest">request</see>, it's validated, a <see cref="ICommandResponse">response</see> is built and finally sent back to the client (and if problems arises the server).
	/// </summary>
	public interface ICommandSerializer
	{
        #region Requests
        /// <summary>
        /// Serializes a <see cref="ICommandRequest">request</see> to a string, suitable for sending over the network.
        /// </summary>
        string SerializeRequest(ICommandRequest request, int responseIdentifier = 0);

        /// <summary>
        /// Deserializes a <see cref="ICommandRequest">request</see> that was received from the network. 
        /// </summary>
        ICommandRequest DeserializeRequest(string json, out int responseIdentifier);

        /// <summary>
        /// Returns the <see cref="ICommandRequestValidator">validator</see> that belongs to the specified <see cref="ICommandRequest">request</see>.
        /// If no validator exists for the request, null is used. The validator can be pulled from a cache.
        /// </summary>
        (string identifier, ICommandRequestValidator validator) SpawnValidator(ICommandRequest request);

        /// <summary>
        /// Despawns the <see cref="ICommandRequestValidator">validator</see> that was spawned for a <see cref="ICommandRequest">request</see>.
        /// 
        /// Normally this function doesn't do anything, but for pooling mechanisms it can be removed instead.
        /// </summary>
        void DespawnValidator(string identifier, ICommandRequestValidator validator);

        /// <summary>
        /// Returns the <see cref="ICommandResponseBuilder">builder</see> that belongs to the specified <see cref="ICommandRequest">request</see>.
        /// If no builder exists for the request, null is used. The builder can be pulled from a cache.
        /// </summary>
        (string identifier, ICommandResponseBuilder responseBuilder) SpawnResponseBuilder(ICommandRequest request);

        /// <summary>
        /// Despawns the <see cref="ICommandResponseBuilder">builder</see> that was spawned for a <see cref="ICommandRequest">request</see>.
        /// 
        /// Normally this function doesn't do anything, but for pooling mechanisms it can be removed instead.
        /// </summary>
        void DespawnResponseBuilder(string identifier, ICommandResponseBuilder responseBuilder);
        #endregion

        #region Responses
        /// <summary>
        /// Serializes a <see cref="ICommandResponse">response</see> to a string, suitable for sending over the network.
        /// </summary>
        string SerializeResponse(ICommandResponse command);

        /// <summary>
        /// Deserializes a <see cref="ICommandResponse">response</see> that was received from the network. 
        /// </summary>
        ICommandResponse DeserializeResponse(string json);

        /// <summary>
        /// Returns the <see cref="ICommandResponseExecutor">executor</see> that belongs to the specified <see cref="ICommandResponse">response</see>.
        /// If no executor exists for the response, null is used. The executor can be pulled from a cache.
        /// </summary>
        (string identifier, ICommandResponseExecutor responseExecutor) SpawnResponseExecutor(ICommandResponse response);

        /// <summary>
        /// Despawns the <see cref="ICommandResponseExecutor">executor</see> that was spawned for a <see cref="ICommandResponse">response</see>.
        /// 
        /// Normally this function doesn't do anything, but for pooling mechanisms it can be removed instead.
        /// </summary>
        void DespawnResponseExecutor(string identifier, ICommandResponseExecutor executor);
        #endregion

        /// <summary>
        /// Sync commands are the only ones applied when the client processing mode is
        /// AllowOnlySyncCommands.
        /// </summary>
        public bool IsSyncCommand(Type type);

        /// <summary>
        /// The identifier is the key used for pooling handles and statistics names.
        /// </summary>
        public string GetIdentifier(Type type);
    }
}
