/*
 * Reads single bytes and big-endian 16-bit values from a stream, returning null instead of
 * throwing when a read fails.
 */
using System;
using System.IO;
using System.Linq;

namespace LibEvremex.Framework
{
    public class BinaryReaderBigEndian : IDisposable
    {
        private BinaryReader _binaryReader = null;

        public long BaseStreamPosition
        {
            get
            {
                return _binaryReader.BaseStream.Position;
            }
            set
            {
                _binaryReader.BaseStream.Position = value;
            }
        }

        public BinaryReaderBigEndian(Stream stream)
        {
            _binaryReader = new BinaryReader(stream);
        }

        public byte? ReadByte()
        {
            try
            {
                return _binaryReader.ReadByte();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ushort? ReadUInt16()
        {
            try
            {
                // The two bytes are reversed before BitConverter, which decodes in machine order;
                // on a little-endian machine bytes 0x12, 0x34 give 0x1234. A read of fewer than
                // two bytes makes ToUInt16 throw, so null is returned, though the stream has still
                // advanced.
                return BitConverter.ToUInt16(_binaryReader.ReadBytes(2).Reverse().ToArray(), 0);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// BinaryReader was created without leaveOpen, so this also closes the stream passed to the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            _binaryReader?.Dispose();
        }
    }
}
