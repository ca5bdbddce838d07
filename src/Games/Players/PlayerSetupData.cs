/*
 * A serializable player name-and-addons record, and player response codes whose default is Empty.
 */
using System;

namespace Fennelia.Networking.Games.Players
{
    [Serializable]
    public struct PlayerSetupData
    {
        public string name;
        public int addons;
    }
    public enum ResponseCodes
    {
        Empty,
        Success,
        InvalidRequest
    }
}
