/*
 * Serializable message with an identifier, log text and a payload kept as Base64 text so
 * JsonUtility can carry it. The constructor can compress the bytes before encoding them. Data
 * decodes the Base64 lazily, and DataString decompresses when flagged and then decodes UTF-8; both
 * cache their result. FromPartials rebuilds a message from the JSON chunks that
 * PartialNetworkMessage.SplitNetworkMessage produces.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.Networking
{
    [System.Serializable]
    public struct NetworkMessage
    {
        public string Identifier;
        public string LogMessage;

        public string Base64Data;

        /// <summary>
        /// Private and without SerializeField, so Unity does not serialize it. A message read from
        /// JSON decodes Base64Data again on its first access.
        /// </summary>
        private byte[] _cachedData;
        /// <summary>
        /// Serialized with the message so the receiver knows whether to decompress.
        /// </summary>
        [SerializeField] private bool _isCompressed;

        public byte[] Data
        {
            get
            {
                // An empty array counts as not cached, so an empty payload is decoded again on
                // every read.
                if (_cachedData == null || _cachedData.Length == 0)
                {
                    _cachedData = System.Convert.FromBase64String(Base64Data);
                }
                
                return _cachedData;
            }
        }

        private string _cachedDataString;
        public string DataString
        {
            get
            {
                // An empty string likewise counts as not cached and is recomputed on each read.
                if (string.IsNullOrEmpty(_cachedDataString))
                {
                    _cachedDataString = System.Text.Encoding.UTF8.GetString(_isCompressed ? Data.Decompress() : Data);
                }
                
                return _cachedDataString;
            }
        }

        public NetworkMessage(string identifier, string logMessage, byte[] data, bool isCompressed)
        {
            this.Identifier = identifier;
            this.LogMessage = logMessage;
            this._isCompressed = isCompressed;
            this.Base64Data = System.Convert.ToBase64String(_isCompressed ? data.Compress() : data);
            this._cachedDataString = null;
            this._cachedData = null;
        }
        
        public override string ToString()
        {
            return string.Format("NetworkMessage({0}, {1}))\n{2}", this.Identifier, this.LogMessage, this.Data);
        }
        
        public static bool operator ==(NetworkMessage msg1, NetworkMessage msg2)
        {
            // Compares decoded text rather than Base64, so equal content compares equal even if
            // one message was compressed and the other was not.
            return msg1.Identifier == msg2.Identifier && msg1.DataString == msg2.DataString;
        }

        public static bool operator !=(NetworkMessage msg1, NetworkMessage msg2)
        {
            return !msg1.Equals(msg2);
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkMessage && this == (NetworkMessage) obj;
        }

        public override int GetHashCode()
        {
            return this.Identifier.GetHashCode() ^ this.DataString.GetHashCode();
        }

        public static NetworkMessage FromPartials(List<PartialNetworkMessage> parts)
        {
            // Sorts the caller's list in place by PackageIndex, so chunks may arrive in any order.
            // The list has to hold every chunk of exactly one message.
            parts.Sort((a, b) => a.PackageIndex.CompareTo(b.PackageIndex));
            List<byte> data = new List<byte>();

            foreach (var part in parts)
            {
                data.AddRange(part.Data);
            }

            // The joined bytes are the UTF-8 JSON of a whole NetworkMessage, parsed back with
            // JsonUtility.
            return JsonUtility.FromJson<NetworkMessage>(System.Text.Encoding.UTF8.GetString(data.ToArray()));
        }
    }
}
