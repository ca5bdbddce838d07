/*
 * Bundles one command's nested types into a pipeline: the validator fails a request whose text is
 * null or empty, the builder copies an accepted request's text into a Response stamped with the
 * sender's client ID and added with SendToAll, and the executor passes each response it runs, with
 * its ExecutorInfo, to the static Executed hook.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace Example
{
    /// <summary>
    /// The example's own command: a client asks to say something, the server validates it and
    /// sends it to every client, and each client prints it.
    /// </summary>
    public class SayCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public string text;
        }

        public class Validator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return string.IsNullOrEmpty(request.text) ? Fail() : Succeed();
            }
        }

        public class Builder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response { text = request.text, fromClient = clientID }, ResponseProcessType.SendToAll);
            }
        }

        public class Response : ICommandResponse
        {
            public string text;
            public int fromClient;
        }

        public class Executor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Static, so one handler serves every executor in the process; while it is null,
            /// executing a response does nothing.
            /// </summary>
            public static Action<Response, ExecutorInfo> Executed;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                Executed?.Invoke(response, info);
            }
        }
    }
}
