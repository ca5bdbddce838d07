/*
 * Turns one incoming request into follow-up server requests and responses. The typed Build and
 * BuildAsync hooks queue work through the Add overloads. Once the Async from BuildAsync completes,
 * each queued item goes to the injected server command processor in the order it was added, and
 * the queue is emptied. The Async returned by the public Build completes with the number of items
 * it dispatched.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// Type safe command response builder
    /// </summary>
    public abstract class AbstractCommandResponseBuilder<T> : IAbstractCommandResponseBuilder, ICommandResponseBuilder where T : ICommandRequest
    {
        [Inject]
        private IServerCommandProcessor _processor;
        /// <summary>
        /// Work queued by the Add overloads, in insertion order. It is drained and cleared only
        /// inside the BuildAsync continuation.
        /// </summary>
        private List<Container> _containers = new List<Container>();
        
        /// <summary>
        /// The typed Build runs first and synchronously, then BuildAsync is started. For example,
        /// if Build adds one request and BuildAsync later adds two responses, the continuation
        /// dispatches all three in that order and completes with 3.
        /// </summary>
        public Async<int> Build(ICommandRequest request, int clientID)
        {
            Async<int> async = new Async<int>();

            // Build the real way
            Build((T) request, clientID);
            
            // and wait for the sub-async
            BuildAsync((T) request, clientID).Wait(() =>
            {
                int completeCount = 0;
                for (int i = 0; i < _containers.Count; i++)
                {
                    Container container = _containers[i];
                    // A container holding neither a request nor a response is skipped and not
                    // counted.
                    if (container.Request != null)
                    {
                        _processor.ProcessServerRequest(container.Request);
                        completeCount++;
                    }
                    else if (container.Response != null)
                    {
                        _processor.ProcessServerResponse(container.Response, container.ProcessType, container.ToClientIDs);
                        completeCount++;
                    }
                }

                // The queue is cleared after dispatch, so the next Build starts from an empty
                // queue.
                _containers.Clear();
                
                async.Complete(completeCount);
            });

            return async;
        }

        protected virtual void Build(T request, int clientID) {}
        protected virtual Async BuildAsync(T request, int clientID)
        {
            return Async.MakePrecompleted();
        }
        
        public void Add(ICommandRequest request)
        {
            // Queued requests are always sent through ProcessServerRequest, so their ProcessType
            // is recorded but not read during dispatch.
            Container c = new Container
            {
                Request = request,
                ProcessType = ResponseProcessType.ExecuteOnServer
            };

            _containers.Add(c);
        }

        public void Add(ICommandResponse response, ResponseProcessType type, int toClientID)
        {
            // Wraps the single client ID in a one-element array and reuses the array overload.
            Add(response, type, new []{toClientID});
        }
        
        /// <summary>
        /// This overload gives the processor a null recipient list.
        /// </summary>
        public void Add(ICommandResponse response, ResponseProcessType type)
        {
            Container c = new Container
            {
                Response = response,
                ProcessType = type,
                ToClientIDs = null
            };

            _containers.Add(c);
        }
        
        public void Add(ICommandResponse response, ResponseProcessType type, int[] toClientIDs)
        {
            Container c = new Container
            {
                Response = response,
                ProcessType = type,
                ToClientIDs = toClientIDs
            };

            _containers.Add(c);
        }

        /// <summary>
        /// One queued item: either a request, or a response with its process type and target client
        /// IDs.
        /// </summary>
        private struct Container
        {
            public int[] ToClientIDs;
            public ICommandRequest Request;
            public ICommandResponse Response;
            public ResponseProcessType ProcessType;
        }
    }
}
