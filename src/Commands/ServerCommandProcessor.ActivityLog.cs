/*
 * Records the full type name of each logged request in a list capped at five entries, newest at
 * index 0.
 */
using System.Collections.Generic;

namespace Fennelia.Networking.Commands
{
    public partial class ServerCommandProcessor
    {
        private List<string> _activityLog = new List<string>();

        /// <summary>
        /// A log of the last five requests processed, newest first
        /// </summary>
        public string[] GetActivityLog()
        {
            // Returns a copy, so callers cannot change the log.
            return _activityLog.ToArray();
        }

        private void LogActivity(ICommandRequest request)
        {
            _activityLog.Insert(0, "Request: " + request.GetType().FullName);

            if (_activityLog.Count > 5)
            {
                _activityLog.RemoveAt(_activityLog.Count - 1);
            }
        }
    }
}
