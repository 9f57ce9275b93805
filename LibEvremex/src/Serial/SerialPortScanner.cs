/*
 * Polls the WMI serial port list on a background thread and turns the differences between scans
 * into events. A concurrent dictionary keyed by COM identifier holds the last known set.
 * Identifiers that appear raise SerialPortConnected and identifiers that vanish raise
 * SerialPortDisconnected, both on the scanner thread. Start and Stop share a lock and communicate
 * with the loop only through the volatile _run flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using NLog;

namespace LibEvremex.Serial
{
    public class SerialPortScanner
    {
        private const string ThreadName = "SerialPortScanner";

        /// <summary>
        /// Keyed only by COM identifier. Ports with no COM name in their caption share the empty
        /// key, so only one of them is kept. A different device showing up under the same name
        /// between two scans raises no event.
        /// </summary>
        private readonly ConcurrentDictionary<string, Win32SerialPort> _devices;
        private readonly object _scannerThreadLock = new object();
        private readonly int _scanIntervalMs;

        /// <summary>
        /// Volatile so that the scanner thread sees the write made by Stop. The loop checks it once
        /// per pass, so a stop takes effect after the current sleep.
        /// </summary>
        private volatile bool _run;

        private Thread _scannerThread;

        public SerialPortScanner(int scanIntervalMs = 2000)
        {
            _devices = new ConcurrentDictionary<string, Win32SerialPort>();
            _scanIntervalMs = scanIntervalMs;
        }
        
        /// <summary>
        ///  A dictionary of the most recent set of connected serial ports.
        /// </summary>    
        public IDictionary<string, Win32SerialPort> Ports => new ReadOnlyDictionary<string, Win32SerialPort>(_devices);

        public event Action<Win32SerialPort> SerialPortConnected;
        public event Action<string> SerialPortDisconnected;

        public void Start()
        {
            lock (_scannerThreadLock)
            {
                if (_run)
                    return;
                _run = true;
                _scannerThread = new Thread(SerialPortScannerThread_Body) {IsBackground = true, Name = ThreadName};
                _scannerThread.Start();
            }
        }

        /// <summary>
        /// Only clears the flag and does not wait for the thread, so events can still fire briefly
        /// after this returns.
        /// </summary>
        public void Stop()
        {
            lock (_scannerThreadLock)
            {
                if (_scannerThread == null || _scannerThread.ThreadState.HasFlag(ThreadState.Unstarted) ||
                    _scannerThread.ThreadState.HasFlag(ThreadState.Stopped) ||
                    _scannerThread.ThreadState.HasFlag(ThreadState.Aborted))
                    return;
                _run = false;
            }
        }

        private void SerialPortScannerThread_Body()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            while (_run)
            {
                try
                {
                    if (!SerialHelpers.TryGetSerialPorts(out var ports))
                    {
                        Thread.Sleep(_scanIntervalMs);
                        continue;
                    }

                    // Additions are handled before removals. TryAdd refuses a key that is already
                    // present, so each new identifier raises Connected once.
                    foreach (var port in ports.Where(p => !_devices.ContainsKey(p.Identifier)))
                    {
                        if (_devices.TryAdd(port.Identifier, port))
                            SerialPortConnected?.Invoke(port);
                    }

                    // Keys of a ConcurrentDictionary is a snapshot, so removing entries inside
                    // this loop is allowed.
                    foreach (var identifier in _devices.Keys.Where(identifier =>
                        !ports.Any(p => p.Identifier.Equals(identifier))))
                    {
                        if (_devices.TryRemove(identifier, out _))
                            SerialPortDisconnected?.Invoke(identifier);
                    }
                    Thread.Sleep(_scanIntervalMs);
                }
                catch (Exception e)
                {
                    // An unexpected exception is printed and ends the loop by clearing the flag.
                    // Start can then launch a fresh thread.
                    Console.WriteLine(e);
                    _run = false;
                }
            }
        }
    }
}
