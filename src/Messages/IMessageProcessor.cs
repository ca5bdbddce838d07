/*
 * Contract to send a Message to int targets and report incoming ones.
 */
using System;

namespace Fennelia.Networking.Messages
{
    public interface IMessageProcessor
    {
        Action<Message> onMessageReceived { get; set; }
        /// <summary>
        /// Unreliable unless the caller passes true.
        /// </summary>
        void Send(Message message, int[] targets, bool reliable = false);
    }
}
