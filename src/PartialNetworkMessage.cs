/*
 * Splits a NetworkMessage into numbered chunks for sending through Photon, and converts chunks to
 * and from Photon hashtables. SplitNetworkMessage serializes the message to JSON and cuts its
 * UTF-8 bytes into pieces of at most MaxMessageSize bytes. Each piece is stamped with its index,
 * the total count, a shared message id and the client id. NetworkMessage.FromPartials reverses
 * this once the receiver has gathered a full set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Networking
{
    /// <summary>
    /// Photon Random Constraints makes sure that messages don't exceed maximum transmit unit (MTU)
    /// But to allow for variable sized data we have to split our network messages up into chunks
    /// See https://doc.photonengine.com/en-us/realtime/current/reference/events for more info.
    /// </summary>
    [Serializable]
    public struct PartialNetworkMessage
    {
        /// <summary>
        /// Source of message ids. Each split takes the current value and increments it, so all
        /// chunks of one message share an id and consecutive splits get different ids.
        /// </summary>
        private static long _counter = 0;
        
        /// <summary>
        /// Upper limit on the payload bytes in one chunk; the other fields and hashtable keys come
        /// on top.
        /// </summary>
        private const int MaxMessageSize = 8191;

        public int PackageIndex;
        public int TotalPackages;
        public long Id;
        public int ClientId;
        public byte[] Data;

        public ExitGames.Client.Photon.Hashtable ConvertToSendableHashtable()
        {
            ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
            // Writes short keys. ConvertFromSendableHashtable reads these and also the longer
            // field names.
            hashtable.Add("PI", this.PackageIndex);
            hashtable.Add("TP", this.TotalPackages);
            hashtable.Add("ID", this.Id);
            hashtable.Add("CID", this.ClientId);
            hashtable.Add("D", this.Data);
            return hashtable;
        }

        public static PartialNetworkMessage ConvertFromSendableHashtable(ExitGames.Client.Photon.Hashtable hashtable)
        {
            // Exactly five entries are required, one per field; any other count throws before any
            // lookup.
            if (hashtable == null || hashtable.Count != 5)
            {
                throw new InvalidOperationException("Cannot convert PartialNetworkMessage. Invalid Hashtable!");
            }
            
            int packageIndex;
            int totalPackages;
            long id;
            int clientId;
            byte[] data;

            // Support old impl as well not to break compability
            if (hashtable.TryGetValue("PI", out var value))
            {
                packageIndex = (int)value;
                totalPackages = (int)hashtable["TP"];
                id = (long)hashtable["ID"];
                clientId = (int)hashtable["CID"];
                data = (byte[])hashtable["D"];
            }
            else
            {
                packageIndex = (int)hashtable["PackageIndex"];
                totalPackages = (int)hashtable["TotalPackages"];
                id = (long)hashtable["Id"];
                clientId = (int)hashtable["ClientId"];
                data = (byte[])hashtable["Data"];
            }
            
            return new PartialNetworkMessage
            {
                PackageIndex = packageIndex,
                TotalPackages = totalPackages,
                Id = id,
                ClientId = clientId,
                Data = data,
            };
        }

        public static PartialNetworkMessage[] SplitNetworkMessage(NetworkMessage msg, int clientId)
        {
            string json = JsonUtility.ToJson(msg);
            // Example: a 20000-byte JSON gives three chunks of 8191, 8191 and 3618 bytes, all
            // sharing one Id.
            var chunks = SplitIntoChunks(System.Text.Encoding.UTF8.GetBytes(json), PartialNetworkMessage.MaxMessageSize);
            var parts = new List<PartialNetworkMessage>();
            long counter = PartialNetworkMessage._counter++;
                
            for (int index = 0; index < chunks.Count; ++index)
            {
                PartialNetworkMessage part = new PartialNetworkMessage
                {
                    PackageIndex = index,
                    TotalPackages = chunks.Count,
                    Data = chunks[index],
                    Id = counter,
                    ClientId = clientId,
                };

                parts.Add(part);
            }

            return parts.ToArray();
        }

        private static IList<byte[]> SplitIntoChunks(byte[] toSplit, int chunkSize)
        {
            int totalLength = toSplit.Length;
            // Rounds up, so the last chunk holds the remainder. An empty input gives zero chunks
            // and an empty list.
            int numberOfChunks = Mathf.CeilToInt((float) totalLength / chunkSize);
            List<byte[]> list = new List<byte[]>(numberOfChunks);
            int remaining = totalLength;
            for (int index = 0; index < numberOfChunks; ++index)
            {
                int length = Mathf.Min(remaining, chunkSize);
                // Offsets step by the full chunk size, so only the last chunk can be shorter.
                int offset = chunkSize * index;
                byte[] destinationArray = new byte[length];
                Array.Copy(toSplit, offset, destinationArray, 0, length);
                list.Add(destinationArray);
                remaining -= length;
            }

            return list;
        }
    }
}
