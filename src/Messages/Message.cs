/*
 * Value pairing a one-byte identifier that labels a message with its untyped payload.
 */
using UnityEngine;

namespace Fennelia.Networking.Messages
{
    public struct Message
    {
        public Message(byte identifier, object data)
        {
            this.identifier = identifier;
            this.data = data;
        }
        public byte identifier;
        public object data;
    }
    
}
