/*
 * Defines two test commands and a sync provider, each command split into request, validator,
 * builder, response and executor classes. A request passes its validator, the builder turns it
 * into responses with a process type, and each executor records what it ran in a static list that
 * tests read. These lists are shared by every test and are not cleared here. StateSyncProvider
 * supplies a StateCommand request for each client.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace LavaNet.Tests
{
    /// <summary>
    /// A command of the caller's making: the server refuses "server-rejects" (the client lets it
    /// through), both refuse empty text, and the builder answers as the request asks.
    /// </summary>
    public class EchoCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public string text;
            public ResponseProcessType type = ResponseProcessType.SendToAllAndExecuteOnServer;
        }

        public class Validator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Null or empty text fails with code 3 on both sides. The exact text
                // "server-rejects" fails only when the server validates, so the client-side check
                // lets it pass.
                if (string.IsNullOrEmpty(request.text)) return Fail(3);
                return info.isValidatingOnServer && request.text == "server-rejects" ? Fail() : Succeed();
            }
        }

        public class Builder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Only SendToClients is addressed to the requesting client; every other process
                // type is added without a client ID.
                if (request.type == ResponseProcessType.SendToClients)
                    Add(new Response { text = request.text }, request.type, clientID);
                else
                    Add(new Response { text = request.text }, request.type);
            }
        }

        public class Response : ICommandResponse
        {
            public string text;
        }

        public class Executor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Records the text with its ExecutorInfo so tests can check where and how each
            /// response ran.
            /// </summary>
            public static readonly List<(string text, ExecutorInfo info)> Executed = new List<(string, ExecutorInfo)>();

            protected override void Execute(Response response, ExecutorInfo info) => Executed.Add((response.text, info));
        }
    }

    /// <summary>
    /// A sync command: its responses still run while the client allows only sync commands.
    /// </summary>
    public class StateCommand : ISyncCommandContainer
    {
        public class Request : ICommandRequest
        {
            public int state;
        }

        public class Validator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) => Succeed();
        }

        public class Builder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // The response goes only to the client that sent the request.
                Add(new Response { state = request.state }, ResponseProcessType.SendToClients, clientID);
            }
        }

        public class Response : ICommandResponse
        {
            public int state;
        }

        public class Executor : AbstractCommandResponseExecutor<Response>
        {
            public static readonly List<int> Executed = new List<int>();

            protected override void Execute(Response response, ExecutorInfo info) => Executed.Add(response.state);
        }
    }

    /// <summary>
    /// Answers a newly connected client with a StateCommand request.
    /// </summary>
    public class StateSyncProvider : ISyncCommandProvider
    {
        /// <summary>
        /// The state encodes the client ID, so a test can tell which client a sync response was
        /// built for; for example, client 2 gets state 102.
        /// </summary>
        public ICommandRequest GetRequest(int clientID) => new StateCommand.Request { state = 100 + clientID };
    }
}
