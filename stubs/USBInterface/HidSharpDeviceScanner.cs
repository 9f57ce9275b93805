// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// Written from its callers in LibEvremex.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace USBInterface.HidSharp
{
    /// <summary>
    /// Polls for HID devices of one vendor and a set of product ids (registered stand-ins
    /// included) and reports each product id as it appears and disappears. Events are raised on
    /// a pool thread; polls never overlap.
    /// </summary>
    public class HidSharpDeviceScanner
    {
        private const int StopWaitMs = 2000;

        private readonly object _lock = new object();
        private readonly object _pollLock = new object();
        private readonly ushort _vendorId;
        private readonly ushort[] _productIds;
        private readonly int _intervalMs;
        private Session _session;

        public HidSharpDeviceScanner(ushort vendorId, IEnumerable<ushort> productIds, int intervalMs)
        {
            _vendorId = vendorId;
            _productIds = productIds.Distinct().ToArray();
            _intervalMs = Math.Max(1, intervalMs);
        }

        /// <summary>
        /// A product id was found that was not present at the previous poll.
        /// </summary>
        public event Action<ushort> ControllerConnected;

        /// <summary>
        /// A product id reported connected is no longer present.
        /// </summary>
        public event Action<ushort> ControllerDisconnected;

        /// <summary>
        /// Polls at once, then every intervalMs. Devices already present are reported connected.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_session != null)
                {
                    return;
                }

                var session = new Session();
                session.Timer = new Timer(Poll, session, Timeout.Infinite, Timeout.Infinite);
                _session = session;
                session.Timer.Change(0, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Stops polling and waits (up to two seconds) for a poll under way to finish, so no event
        /// follows. Raises no disconnect events; a later Start reports present devices again.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _session?.Timer.Dispose();
                _session = null;
            }

            // Re-entrant when Stop is called from a handler on the polling thread.
            if (Monitor.TryEnter(_pollLock, StopWaitMs))
            {
                Monitor.Exit(_pollLock);
            }
        }

        private void Poll(object state)
        {
            var session = (Session)state;
            lock (_pollLock)
            {
                if (!IsCurrent(session))
                {
                    return;
                }

                var present = UsbHelpers.FindPresentProductIds(_vendorId, _productIds);
                foreach (var productId in session.Connected.Where(id => !present.Contains(id)).ToList())
                {
                    session.Connected.Remove(productId);
                    Raise(session, ControllerDisconnected, productId);
                }

                foreach (var productId in _productIds.Where(id => present.Contains(id) && !session.Connected.Contains(id)))
                {
                    session.Connected.Add(productId);
                    Raise(session, ControllerConnected, productId);
                }
            }

            lock (_lock)
            {
                // Re-armed only after this poll, so a slow handler never makes polls overlap.
                if (_session == session)
                {
                    session.Timer.Change(_intervalMs, Timeout.Infinite);
                }
            }
        }

        private bool IsCurrent(Session session)
        {
            lock (_lock)
            {
                return _session == session;
            }
        }

        private void Raise(Session session, Action<ushort> handler, ushort productId)
        {
            if (!IsCurrent(session))
            {
                return;
            }

            try
            {
                handler?.Invoke(productId);
            }
            catch (Exception ex)
            {
                // A failing handler (e.g. a device that would not open) must not stop the scanner.
                Trace.TraceError("HidSharpDeviceScanner: a handler for 0x{0:X4} threw: {1}", productId, ex);
            }
        }

        /// <summary>
        /// The state of one Start..Stop run.
        /// </summary>
        private sealed class Session
        {
            public readonly HashSet<ushort> Connected = new HashSet<ushort>();
            public Timer Timer;
        }
    }
}
