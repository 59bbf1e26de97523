/*
 * Buffers timestamped text lines between StartCollectingEvents and StopCollectingEvents, and
 * GetPendingEvents drains whatever has built up so far. Every method locks the same StringBuilder.
 * This keeps lines queued from callback threads from interleaving with a drain from the script.
 * Start clears old lines; Stop turns collection off and returns the lines still waiting.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    public class EventCollector
    {
        private StringBuilder _pendingEvents = new StringBuilder();

        internal bool CollectEvents { get; private set; }

        public void StartCollectingEvents()
        {
            lock(_pendingEvents)
            {
                this.CollectEvents = true;
                _pendingEvents.Clear();
            }
        }

        public string StopCollectingEvents()
        {
            lock (_pendingEvents)
            {
                this.CollectEvents = false;
                // The monitor is reentrant, so calling GetPendingEvents inside this lock is
                // allowed, and the flag change and final drain happen as one step.
                return GetPendingEvents();
            }
        }

        public string GetPendingEvents()
        {
            lock (_pendingEvents)
            {
                var events = this._pendingEvents.ToString();
                _pendingEvents.Clear();
                return events;
            }
        }

        internal void QueueEvent(string eventString)
        {
            lock (_pendingEvents)
            {
                // Checked again under the lock because callers test CollectEvents without it. An
                // event that arrives just after Stop is therefore dropped.
                if (CollectEvents)
                {
                    // Each line is a sortable UTC timestamp (yyyy-MM-ddTHH:mm:ss), then ": ", then
                    // the event text.
                    _pendingEvents.AppendLine(DateTime.UtcNow.ToString("s") + ": " + eventString);
                }
            }
        }
    }
}
