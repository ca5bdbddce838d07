/*
 * Extends the player manager for clients with a sync callback and an asynchronous setup taking a
 * name and an addons value.
 */
using System;
using Fennelia.Utilities;
using Fennelia.Networking.Games.Players;

namespace Fennelia.Networking
{
    public interface IClientPlayerManager : IPlayerManager
    {
        public Action OnSynced { get; set; }
        public Async<ResponseCodes> Setup(string name, int addons);
    }
}
