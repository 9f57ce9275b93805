namespace LibEvremex.Framework
{
    using System;
    using System.IO;

    /// <summary>
    /// Wrapper around default binary writer that only supports writing of values in big endian (poortewaaners)
    /// </summary>
    public class BinaryWriterBigEndian : IDisposable
    {
        /// <summary>
        /// Every Write returns the number of bytes written, or null on failure.
        /// </summary>
        private BinaryWriter _binaryWriter;

        public BinaryWriterBigEndian(Stream stream)
        {
            _binaryWriter = new BinaryWriter(stream);
        }

        public long BaseStreamPosition
        {
            get => _binaryWriter.BaseStream.Position;
            set => _binaryWriter.BaseStream.Position = value;
        }

        /// <summary>
        /// Writes a one-byte unsigned integer to the current stream and writes the lower 8 bit of the supplied value.
        /// Byte order: Least significant byte MSB -> LSB
        /// </summary>
        /// <returns>Amount of bytes written</returns>
        public int? Write(byte value)
        {
            try
            {
                // A single byte has no byte order, so it is written as is.
                _binaryWriter.Write(value);
                return 1;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a two-byte unsigned integer to the current stream and writes the lower 16 bit of the supplied value.
        /// Byte order: Most significant byte MSB -> LSB
        /// </summary>
        /// <returns>Amount of bytes written</returns>
        public int? Write(ushort value)
        {
            try
            {
                // High byte first. For example, 0x1234 is written as 0x12 then 0x34.
                _binaryWriter.Write((byte)(value >> 8));
                _binaryWriter.Write((byte)value);
                return 2;
            }
            catch (Exception)
            {
                // If the first byte was written and the second failed, the stream is left holding
                // a partial value.
                return null;
            }
        }

        public void Dispose()
        {
            // Disposing the writer also closes the wrapped stream.
            _binaryWriter?.Dispose();
        }
    }
}
