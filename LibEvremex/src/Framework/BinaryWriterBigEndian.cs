/*
 * Writes single bytes and 16-bit values in big-endian order to a stream, returning the number of
 * bytes written, or null if the write throws.
 */
using System;
using System.IO;

namespace LibEvremex.Framework
{
    public class BinaryWriterBigEndian : IDisposable
    {
        private BinaryWriter _binaryWriter = null;

        public long BaseStreamPosition
        {
            get
            {
                return _binaryWriter.BaseStream.Position;
            }
            set
            {
                _binaryWriter.BaseStream.Position = value;
            }
        }

        public BinaryWriterBigEndian(Stream stream)
        {
            _binaryWriter = new BinaryWriter(stream);
        }

        public int? Write(byte value)
        {
            try
            {
                _binaryWriter.Write(value);
                return 1;
            }
            catch(Exception)
            {
                return null;
            }
        }

        public int? Write(ushort value)
        {
            try
            {
                // High byte first, independent of machine order: 0x1234 is written as 0x12 then
                // 0x34. If the second write throws, the first byte has already gone to the stream
                // and null is returned.
                _binaryWriter.Write((byte)(value >> 8));
                _binaryWriter.Write((byte)value);
                return 2;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// BinaryWriter was created without leaveOpen, so this flushes it and also closes the
        /// stream passed to the constructor.
        /// </summary>
        public void Dispose()
        {
            _binaryWriter?.Dispose();
        }
    }
}
