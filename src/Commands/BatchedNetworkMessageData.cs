/*
 * Holds a group of network messages bound for one set of recipients, serializable so the whole
 * group can travel as a single message. It also estimates the group's size and tests whether
 * another message's recipients match, so that message can join the group.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Networking.Commands
{
    [System.Serializable]
    public class BatchedNetworkMessageData
    {
        [UnityEngine.SerializeField]
        bool _sendToAll;
        public bool SendToAll { get { return _sendToAll; } }

        [UnityEngine.SerializeField]
        int[] _toClients;
        public int[] ToClients { get { return _toClients; } }

        public List<NetworkMessage> Messages = new List<NetworkMessage>();

        public BatchedNetworkMessageData(bool sendToAll, int[] toClients)
        {
            _sendToAll = sendToAll;
            _toClients = toClients;
        }

        /// <summary>
        /// Adds each message's payload bytes plus two bytes per character of its log text and its
        /// identifier; a 100-byte payload with identifier "cmd" and no log text gives 106.
        /// </summary>
        public int ApproximateByteSize
        {
            get
            {
                int result = 0;

                foreach (var msg in Messages)
                {
                    result += msg.Data.Length;
                    
                    // Just for logging purposes when we split up large batches
                    if (!string.IsNullOrEmpty(msg.LogMessage))
                    {
                        result += msg.LogMessage.Length * 2;
                    }

                    if (!string.IsNullOrEmpty(msg.Identifier))
                    {
                        result += msg.Identifier.Length * 2;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Two send-to-all targets always match, whatever their arrays hold. Otherwise both flags
        /// must be false and the client arrays must be equal element by element in the same order,
        /// so [1,2] and [2,1] count as different recipients.
        /// </summary>
        public bool HasSameRecipients(bool otherMessageSendToAll, int[] otherMessageRecipients)
        {
            if (SendToAll && otherMessageSendToAll)
            {
                return true;
            }

            if (SendToAll != otherMessageSendToAll)
            {
                return false;
            }
            
            if (ToClients.Length != otherMessageRecipients.Length)
            {
                return false;
            }

            for (int i = 0; i < ToClients.Length; i++)
            {
                if (ToClients[i] != otherMessageRecipients[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
