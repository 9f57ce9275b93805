/*
 * Wraps BinaryReader to read single bytes and big-endian 16-bit values, and returns null in place
 * of any exception from a read.
 */
using System;
using System.IO;
using System.Linq;

namespace LibEvremex.Framework
{
    public class BinaryReaderBigEndian : IDisposable
    {
        private BinaryReader _binaryReader;

        public BinaryReaderBigEndian(Stream stream)
        {
            // Disposing this wrapper disposes the BinaryReader, which also closes the stream
            // passed in.
            this._binaryReader = new BinaryReader(stream);
        }

        public long BaseStreamPosition
        {
            get
            {
                return this._binaryReader.BaseStream.Position;
            }
            set
            {
                this._binaryReader.BaseStream.Position = value;
            }
        }

        public byte? ReadByte()
        {
            try
            {
                return this._binaryReader.ReadByte();
            }
            //Could not because end of stream is reached
            catch (Exception)
            {

            }

            return null;
        }

        public ushort? ReadUInt16()
        {
            try
            {
                // The two bytes are reversed before BitConverter decodes them, so 0x12 followed by
                // 0x34 yields 0x1234 on a little-endian host. If only one byte remains, ReadBytes
                // returns a shorter array and BitConverter throws, so the result is null even
                // though that byte has been consumed.
                return BitConverter.ToUInt16(this._binaryReader.ReadBytes(2).Reverse().ToArray(), 0);
            }
            //Could not because end of stream is reached
            catch (Exception)
            {

            }

            return null;
        }

        public void Dispose()
        {
            this._binaryReader?.Dispose();
        }     
    }
}
