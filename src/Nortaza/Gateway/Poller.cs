using System;
using System.Diagnostics;
using System.Threading;

namespace Nortaza.Gateway
{
    /// <summary>
    /// Runs a poll on a pool thread every PollingInterval milliseconds, one poll at a time. A poll
    /// that throws is logged and the next one runs as planned.
    /// </summary>
    public sealed class Poller
    {
        private readonly Action poll;
        private readonly object sync = new object();
        private Timer timer;

        public Poller(Action poll)
        {
            this.poll = poll;
        }

        public int PollingInterval { get; set; } = 1000;

        public void StartPolling()
        {
            lock (sync)
                timer = timer ?? new Timer(Tick, null, 0, Timeout.Infinite);
        }

        public void StopPolling()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private void Tick(object state)
        {
            try
            {
                poll();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Poll failed: {ex.Message}");
            }
            lock (sync)
                timer?.Change(PollingInterval, Timeout.Infinite);
        }
    }
}
