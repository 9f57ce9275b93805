// A replacement for the third-party XModemProtocol sender over a SerialPort.
// Written from its callers in LibEvremex.
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using XModemProtocol.EventData;

namespace XModemProtocol
{
    /// <summary>
    /// Sends <see cref="Data"/> over an open <see cref="Port"/> with XModem-CRC. <see cref="Send"/>
    /// runs the whole transfer on the caller's thread and raises <see cref="Completed"/> or
    /// <see cref="Aborted"/> before it returns.
    /// </summary>
    public class XModemCommunicator
    {
        private const byte SOH = 0x01;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte CrcRequest = (byte)'C';
        private const byte Padding = 0x1A;
        private const int BlockSize = 128;
        private const int MaxRetries = 10;
        private const int StartTimeoutMs = 30000;
        private const int ResponseTimeoutMs = 10000;

        private int _sending;

        public SerialPort Port { get; set; }

        public XModemMode Mode { get; set; } = XModemMode.CRC;

        public byte[] Data { get; set; }

        public event EventHandler<CompletedEventArgs> Completed;

        public event EventHandler<AbortedEventArgs> Aborted;

        /// <summary>
        /// Runs the transfer and returns when it has ended. Throws at once if Port is missing or
        /// closed, Data is missing, or a transfer is already running.
        /// </summary>
        public void Send()
        {
            if (Port == null || !Port.IsOpen)
            {
                throw new InvalidOperationException("The serial port is not open.");
            }

            if (Data == null)
            {
                throw new InvalidOperationException("No data to send.");
            }

            if (Interlocked.CompareExchange(ref _sending, 1, 0) != 0)
            {
                throw new InvalidOperationException("A transfer is already running.");
            }

            Transfer(Port, (byte[])Data.Clone());
        }

        private void Transfer(SerialPort port, byte[] data)
        {
            bool success;
            var readTimeout = port.ReadTimeout;
            try
            {
                success = WaitForStart(port) && SendBlocks(port, data) && SendEndOfTransmission(port);
                if (!success)
                {
                    Cancel(port);
                }
            }
            catch (Exception ex)
            {
                // Port closed or failed under us.
                Trace.TraceWarning("XModem: transfer failed: {0}", ex.Message);
                success = false;
            }
            finally
            {
                try
                {
                    port.ReadTimeout = readTimeout;
                }
                catch (Exception)
                {
                    // A disposed port keeps no timeout.
                }

                Interlocked.Exchange(ref _sending, 0);
            }

            if (success)
            {
                Completed?.Invoke(this, new CompletedEventArgs());
            }
            else
            {
                Aborted?.Invoke(this, new AbortedEventArgs());
            }
        }

        /// <summary>
        /// Waits for the receiver's 'C'; false on timeout or cancel.
        /// </summary>
        private static bool WaitForStart(SerialPort port)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(StartTimeoutMs);
            var cancels = 0;
            while (true)
            {
                var response = ReadByte(port, deadline);
                switch (response)
                {
                    case -1:
                        return false;
                    case CrcRequest:
                        return true;
                    case CAN:
                        if (++cancels >= 2)
                        {
                            return false;
                        }

                        break;
                    default:
                        cancels = 0;
                        break;
                }
            }
        }

        private static bool SendBlocks(SerialPort port, byte[] data)
        {
            var packet = new byte[3 + BlockSize + 2];
            byte blockNumber = 1;
            for (var offset = 0; offset < data.Length; offset += BlockSize, blockNumber++)
            {
                packet[0] = SOH;
                packet[1] = blockNumber;
                packet[2] = (byte)~blockNumber;
                var count = Math.Min(BlockSize, data.Length - offset);
                Array.Copy(data, offset, packet, 3, count);
                for (var i = 3 + count; i < 3 + BlockSize; i++)
                {
                    packet[i] = Padding;
                }

                var crc = Crc16(packet, 3, BlockSize);
                packet[3 + BlockSize] = (byte)(crc >> 8);
                packet[4 + BlockSize] = (byte)crc;

                if (!SendUntilAcknowledged(port, packet))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool SendEndOfTransmission(SerialPort port)
        {
            return SendUntilAcknowledged(port, new[] { EOT });
        }

        /// <summary>
        /// Sends the packet and waits for ACK, resending on NAK or timeout up to MaxRetries times.
        /// False when out of retries or the receiver cancels (two CANs).
        /// </summary>
        private static bool SendUntilAcknowledged(SerialPort port, byte[] packet)
        {
            for (var attempt = 0; attempt <= MaxRetries; attempt++)
            {
                port.Write(packet, 0, packet.Length);
                var deadline = DateTime.UtcNow.AddMilliseconds(ResponseTimeoutMs);
                var cancels = 0;
                var resend = false;
                while (!resend)
                {
                    var response = ReadByte(port, deadline);
                    switch (response)
                    {
                        case ACK:
                            return true;
                        case NAK:
                        case -1:
                            resend = true;
                            break;
                        case CAN:
                            if (++cancels >= 2)
                            {
                                return false;
                            }

                            break;
                        default:
                            // Noise, or a late 'C' from the start: keep waiting.
                            cancels = 0;
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tells the receiver the transfer is off.
        /// </summary>
        private static void Cancel(SerialPort port)
        {
            port.Write(new[] { CAN, CAN, CAN }, 0, 3);
        }

        /// <summary>
        /// The next byte from the port, or -1 once the deadline has passed.
        /// </summary>
        private static int ReadByte(SerialPort port, DateTime deadline)
        {
            var remainingMs = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
            if (remainingMs <= 0)
            {
                return -1;
            }

            port.ReadTimeout = remainingMs;
            try
            {
                return port.ReadByte();
            }
            catch (TimeoutException)
            {
                return -1;
            }
        }

        /// <summary>
        /// CRC-16/XMODEM: polynomial 0x1021, initial value 0, no reflection.
        /// </summary>
        private static ushort Crc16(byte[] buffer, int offset, int count)
        {
            ushort crc = 0;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(buffer[i] << 8);
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }

            return crc;
        }
    }
}
