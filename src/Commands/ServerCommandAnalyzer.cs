/*
 * Profiles nested server commands. Start opens a timed node, as a new root when none is open or as
 * a child of the innermost open node, and returns an id used to add raw and compressed byte counts
 * and later to Stop it. Stopping records the node's time and own size in per-identifier
 * statistics, and moves back to the parent if the node was innermost. Closing the root logs the
 * whole tree and resets the id counter, and the gathered statistics can be written to a text file
 * sorted by largest size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Mathf = UnityEngine.Mathf;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Can be used to profile multiple commands nested inside one single command
    /// </summary>
    public class ServerCommandAnalyzer
    {
        /// <summary>
        /// Open nodes by id; a node leaves this map on Stop, after which appends and stops using
        /// its id are ignored.
        /// </summary>
        private Dictionary<int, ActiveCommand> _allActiveCommands = new Dictionary<int, ActiveCommand>();
        private Dictionary<string, CommandStatistics> _allStatistics = new Dictionary<string, CommandStatistics>();
        /// <summary>
        /// Innermost open node; null between root commands.
        /// </summary>
        private ActiveCommand _currentActiveCommand;
        /// <summary>
        /// Ids count up from 0 within one root tree and start again at 0 once the root stops.
        /// </summary>
        private int _uniqueIdCounter;

        private class ActiveCommand
        {
            public string Identifier;
            public int UniqueId;
            public ActiveCommand Parent;
            public int SizeInBytes;
            public int CompressedSizeInBytes;

            /// <summary>
            /// Recursively adds every descendant's size to this node's own, so a 100-byte root with
            /// children of 40 and 60 bytes reports 200.
            /// </summary>
            public int SizeWithChildrenInBytes
            {
                get
                {
                    int length = SizeInBytes;

                    foreach (var child in Children)
                    {
                        length += child.SizeWithChildrenInBytes;
                    }

                    return length;
                }
            }

            public int CompressedSizeWithChildrenInBytes
            {
                get
                {
                    int length = CompressedSizeInBytes;

                    foreach (var child in Children)
                    {
                        length += child.CompressedSizeWithChildrenInBytes;
                    }

                    return length;
                }
            }

            /// <summary>
            /// Runs from Start until Stop, so the parent's time includes nested commands opened and
            /// closed within that span.
            /// </summary>
            public Stopwatch Stopwatch = new Stopwatch();
            public List<ActiveCommand> Children = new List<ActiveCommand>();
        }

        private class CommandStatistics
        {
            public string Identifier;
            public long BestTime;
            public long WorstTime;
            public int SmallestSize;
            public int LargestSize;
            public int Usages;
            public int AccumulatedSizes;
            public long AccumulatedTimes;

            /// <summary>
            /// Integer division truncates; Usages is at least 1 because an entry is only created
            /// while counting a use.
            /// </summary>
            public long AverageTime => AccumulatedTimes / Usages;
            public long AverageSize => AccumulatedSizes / Usages;
        }

        /// <summary>
        /// Start profiling a command
        /// </summary>
        public int Start(string identifier)
        {
            var activeCommand = new ActiveCommand();

            // If null this is the first command, thus the outer root command
            if (_currentActiveCommand == null)
            {
                _currentActiveCommand = activeCommand;
            }
            // Otherwise it's a nested command
            else
            {
                activeCommand.Parent = _currentActiveCommand;
                _currentActiveCommand.Children.Add(activeCommand);
                // The new node becomes innermost, so the next Start nests under it until it stops.
                _currentActiveCommand = activeCommand;
            }

            activeCommand.Identifier = identifier;
            activeCommand.UniqueId = _uniqueIdCounter;

            _uniqueIdCounter++;
            _allActiveCommands.Add(activeCommand.UniqueId, activeCommand);
            activeCommand.Stopwatch.Start();

            return activeCommand.UniqueId;
        }

        /// <summary>
        /// Use this to add the size of the data being sent so you can see how large the payload is in kb
        /// </summary>
        public void AppendSizeInBytes(int uniqueId, int sizeInBytes)
        {
            if (_allActiveCommands.TryGetValue(uniqueId, out var activeCommand))
            {
                activeCommand.SizeInBytes += sizeInBytes;
            }
        }

        /// <summary>
        /// Use this to add the compressed size of the data being sent so you can see how large the payload is in kb
        /// </summary>
        public void AppendCompressedSizeInBytes(int uniqueId, int compressedSizeInBytes)
        {
            if (_allActiveCommands.TryGetValue(uniqueId, out var activeCommand))
            {
                activeCommand.CompressedSizeInBytes += compressedSizeInBytes;
            }
        }

        /// <summary>
        /// Stops an active profiling command (this will print out the entire tree of stopwatches if this was the root command )
        /// </summary>
        public void Stop(int uniqueId)
        {
            // Stopping a node that is not the innermost one records its statistics but leaves the
            // current node unchanged. The tree's shape therefore depends on nested Start and Stop
            // pairs closing in reverse order.
            if (_allActiveCommands.TryGetValue(uniqueId, out var activeCommand))
            {
                activeCommand.Stopwatch.Stop();
                _allActiveCommands.Remove(uniqueId);
                AddToStatistics(activeCommand);

                if (_currentActiveCommand == activeCommand)
                {
                    _currentActiveCommand = _currentActiveCommand.Parent;

                    if (_currentActiveCommand == null)
                    {
                        // The counter resets only once the root closes, so ids stay unique within
                        // one tree.
                        _uniqueIdCounter = 0;
                        Debug.Log(PrintCommand(activeCommand));
                    }
                }
            }
        }

        private void AddToStatistics(ActiveCommand command)
        {
            if (!_allStatistics.TryGetValue(command.Identifier, out var statistics))
            {
                // Extremes start at opposite limits so the first recorded use sets best, worst,
                // smallest and largest.
                statistics = new CommandStatistics()
                {
                    Identifier = command.Identifier,
                    BestTime = long.MaxValue,
                    WorstTime = long.MinValue,
                    LargestSize = int.MinValue,
                    SmallestSize = int.MaxValue
                };
                _allStatistics.Add(command.Identifier, statistics);
            }

            statistics.Usages++;

            var elapsedMilliseconds = command.Stopwatch.ElapsedMilliseconds;
            statistics.AccumulatedTimes += elapsedMilliseconds;
            // Only the node's own bytes count here, not its children's, unlike the totals in the
            // printed tree.
            statistics.AccumulatedSizes += command.SizeInBytes;

            if (elapsedMilliseconds < statistics.BestTime)
            {
                statistics.BestTime = elapsedMilliseconds;
            }

            if (elapsedMilliseconds > statistics.WorstTime)
            {
                statistics.WorstTime = elapsedMilliseconds;
            }

            if (command.SizeInBytes > statistics.LargestSize)
            {
                statistics.LargestSize = command.SizeInBytes;
            }

            if (command.SizeInBytes < statistics.SmallestSize)
            {
                statistics.SmallestSize = command.SizeInBytes;
            }
        }

        private string PrintCommand(ActiveCommand command, int depth = 0)
        {
            // Sizes are divided by 1000 for kb. The saving is one minus compressed over raw, each
            // floored at 0.01 kb: raw 10 kb and compressed 2.5 kb print -75%, and with both at
            // zero the floors make it 0%.
            var sizeInKb = command.SizeWithChildrenInBytes / 1000f;
            var compressedSizeInKb = command.CompressedSizeWithChildrenInBytes / 1000f;
            string res = $"<color=yellow>{command.Identifier}</color>: [{command.Stopwatch.ElapsedMilliseconds} ms] [{sizeInKb.ToString(System.Globalization.CultureInfo.InvariantCulture)}kb] [Compressed: {compressedSizeInKb.ToString(System.Globalization.CultureInfo.InvariantCulture)}kb <color=green>-{Mathf.RoundToInt((1 - (Mathf.Max(0.01f, compressedSizeInKb) / Mathf.Max(0.01f, sizeInKb))) * 100)}%</color>]\n";

            foreach (var child in command.Children)
            {
                // Each child's line is prefixed with depth+1 dashes, so the root's direct children
                // show one dash and their children two.
                for (int i = 0; i < depth + 1; i++)
                {
                    res += "-";
                }

                res += PrintCommand(child, depth + 1);
            }

            return res;
        }

        // Stores all command profiling statistics to a file
        public void StoreCommandStatisticsToFile(string filePath)
        {
            var sortedStatistics = new List<CommandStatistics>(_allStatistics.Values);
            // Orders entries by largest single size, biggest first.
            sortedStatistics.Sort((a, b) => b.LargestSize.CompareTo(a.LargestSize));

            var lines = new List<string>();

            foreach (var stats in sortedStatistics)
            {
                string res = $"{stats.Identifier}: [Usages: {stats.Usages}] ";
                res += $"[Size. avg: {(stats.AverageSize/1000f).ToString(System.Globalization.CultureInfo.InvariantCulture)}kb best: {(stats.SmallestSize/1000f).ToString(System.Globalization.CultureInfo.InvariantCulture)}kb worst: {(stats.LargestSize/1000f).ToString(System.Globalization.CultureInfo.InvariantCulture)}kb] ";
                res += $"[Time. avg: {stats.AverageTime}ms best: {stats.BestTime}ms worst: {stats.WorstTime}ms]";

                lines.Add(res);
            }
            
            // WriteAllLines creates or overwrites the file with one line per command identifier.
            System.IO.File.WriteAllLines(filePath, lines);
        }
    }
}
