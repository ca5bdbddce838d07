/*
 * Connection protocol choice with port and ping options. The constructor defaults to TCP, standard
 * ports and a ping interval of 1000, and AreEqual compares all three fields.
 */
using UnityEngine.Scripting;

namespace Fennelia.Networking
{
    public struct ProtocolSettings
    {
        public NetworkProtocol Protocol;                      // Network protocol
        public bool UseAlternativePorts;          // Only for TCP and WS
        public int TimePingInterval;              // Only for TCP time pings
        
        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this constructor.
        /// </summary>
        [Preserve]
        public ProtocolSettings(NetworkProtocol protocol = NetworkProtocol.TCP, bool useAlternativePorts = false, 
            int timePingInterval = 1000)
        {
            this.Protocol = protocol;
            this.UseAlternativePorts = useAlternativePorts;
            this.TimePingInterval = timePingInterval;
        }

        /// <summary>
        /// Compares field by field; the struct defines no == operator.
        /// </summary>
        public bool AreEqual(ProtocolSettings other)
        {
            return this.Protocol == other.Protocol 
                   && this.UseAlternativePorts == other.UseAlternativePorts 
                   && this.TimePingInterval == other.TimePingInterval;
        }
    }
}
