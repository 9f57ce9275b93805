using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Protocol.Common;

// All the reports have the structure:
//
// Byte 0    |Byte 1           |Byte 2          |Byte 3         |Byte 4  .. Byte 63,64
// ReportID  |Parameter Group  |Parameter ID    |(Correlation ID|)Data
// ReportID  |Cfg Profile      |  CfgDataBuf .. ...
public static class DongleInterface
{
    #region Properties

    public const Byte REPORT_ID_DONGLE_TX = 0x05;
    public const int HID_REPORT_SIZE = 64;

    #endregion
    #region Methods

    /// <summary>
    /// The buffer is a fixed 64-byte array, so the MemoryStream cannot grow. Writing past 64 bytes
    /// throws, and any byte left unwritten stays zero.
    /// </summary>
    public static Byte[] CreateReport(Action<BinaryWriter> report)
    {
        var buffer = new Byte[HID_REPORT_SIZE];
        using (var stream = new MemoryStream(buffer))
        using (var writer = new BinaryWriter(stream))
        {
            report(writer);
        }
        return buffer;
    }

    /// <summary>
    /// Request without a correlation ID. It is three bytes long and the rest of the report is zero.
    /// </summary>
    public static Byte[] CreateRequest(Byte parameterGroup, Byte parameterId) =>
        CreateReport(report =>
        {
            report.Write(REPORT_ID_DONGLE_TX);
            // Requests set the top bit of the group byte. Commands write the group as given, so a
            // group that already has its top bit set reads the same as a request.
            report.Write(Flag.MakeRequest(parameterGroup));
            report.Write(parameterId);
        });

    public static Byte[] CreateRequest(EParameterGroup parameterGroup, Byte parameterId, ICorrelationId correlationId, Action<BinaryWriter>? payload = null) =>
        CreateRequest((Byte)parameterGroup, parameterId, correlationId, payload);
    
    public static Byte[] CreateCommand(EParameterGroup parameterGroup, Byte parameterId, ICorrelationId correlationId, Action<BinaryWriter>? payload = null) =>
        CreateCommand((Byte) parameterGroup, parameterId, correlationId, payload);
    
    /// <summary>
    /// Creates a new read request for a peer parameter of the given group and ID.
    /// </summary>
    /// <param name="parameterGroup">ID of the parameter group the parameter belongs to.</param>
    /// <param name="parameterId">ID for the requested parameter</param>
    /// <returns>The request packet.</returns>
    public static Byte[] CreateRequest(Byte parameterGroup, Byte parameterId, ICorrelationId correlationId, Action<BinaryWriter>? payload = null) =>
        CreateReport(report =>
        {
            report.Write(REPORT_ID_DONGLE_TX);
            report.Write(Flag.MakeRequest(parameterGroup));
            report.Write(parameterId);
            // Passing a NoCorrelationId here throws as soon as the report is built.
            report.Write(correlationId.Value);
            // The payload starts at byte 4 and must fit into the remaining 60 bytes.
            payload?.Invoke(report);
        });

    /// <summary>
    /// Creates a new write request for the given peer parameter.
    /// </summary>
    /// <param name="parameterGroup">ID of the parameter group the parameter belongs to.</param>
    /// <param name="parameterId">ID of the parameter to set</param>
    /// <param name="correlationId">ID used to correlate the request to a response.</param>
    /// <param name="payload">The parameter values to set.</param>
    /// <returns>The command packet.</returns>
    public static Byte[] CreateCommand(Byte parameterGroup, Byte parameterId, ICorrelationId correlationId, Action<BinaryWriter>? payload = null) =>
        CreateReport(report =>
        {
            report.Write(REPORT_ID_DONGLE_TX);
            report.Write(parameterGroup);
            report.Write(parameterId);
            report.Write(correlationId.Value);
            payload?.Invoke(report);
        });

    public static Byte[] CreateCommand(Byte parameterGroup, Byte parameterId, Action<BinaryWriter>? payload = null) =>
        CreateReport(report =>
        {
            report.Write(REPORT_ID_DONGLE_TX);
            report.Write(parameterGroup);
            report.Write(parameterId);
            // Without a correlation ID, the payload starts at byte 3.
            payload?.Invoke(report);
        });
    
    public static Byte[] CreateCommand(Byte parameterGroup, Action<BinaryWriter>? payload = null) =>
        CreateReport(report =>
        {
            report.Write(REPORT_ID_DONGLE_TX);
            report.Write(parameterGroup);
            // Only the report ID and group are written, so the payload starts at byte 2.
            payload?.Invoke(report);
        });

    /// <summary>
    /// The caller's delegate reads from offset 0, which is the report ID. A null delegate reads
    /// nothing.
    /// </summary>
    public static void Read(in Byte[] report, Action<BinaryReader>? reader)
    {
        using (var stream = new MemoryStream(report))
        using (var bufferReader = new BinaryReader(stream))
        {
            reader?.Invoke(bufferReader);
        }
    }

    public static void DumpRawReport(in String name, in BinaryReader reader, Int32 length = HID_REPORT_SIZE)
    {
        // Rewinds the caller's reader and leaves it after the dumped bytes, so the caller has to
        // seek again before reading any further.
        reader.BaseStream.Position = 0;
        DumpRawReport(in name, reader.ReadBytes(length));
    }

    public static void DumpRawReport(in String name, in Byte[] report)
    {
        Console.Write($"<[{name}] ");
        for (var i = 0; i < report.Length; i++)
        {
            Console.Write($"{report[i]:X2}" + (i < report.Length - 1 ? " " : String.Empty));    
        }
        Console.WriteLine(">");
    }
    
    public static Byte GetLowNibble(in Byte b) => (Byte) (b & 0x0F);
    
    public static Byte GetHighNibble(in Byte b) => (Byte)((b >> 4) & 0x0F);

    /// <summary>
    /// Expects low to be below 16, because higher bits would overlap high. Bits of high above the
    /// fourth are dropped by the cast. For example, 0xA and 0xB give 0xAB.
    /// </summary>
    public static Byte CombineNibbles(in Byte high, in Byte low) => (Byte)((high << 4) | (low));

    #endregion

    #region Sub-Classes

    public static class Flag
    {
        #region Properties

        public const Byte IsRequest	= 0x80;

        #endregion
        #region Methods

        /// <summary>
        /// Example: group 0x03 becomes 0x83.
        /// </summary>
        public static Byte MakeRequest(in Byte parameterGroup) => (Byte)(parameterGroup | IsRequest);

        #endregion
    }

    public static class StreamPosition
    {
        #region Properties

        public const Int32 ReportId = 0;
        public const Int32 ParameterGroup = 1;
        public const Int32 ParameterId = 2;
        public const Int32 CorrelationId = 3;
        /// <summary>
        /// The payload of a command without a correlation ID shares offset 3 with the correlation
        /// ID.
        /// </summary>
        public const Int32 Payload = 3;
        /// <summary>
        /// Config reports use a different layout: the profile is at byte 4 and the data starts at
        /// byte 5.
        /// </summary>
        public const Int32 ConfigProfile = 4;
        public const Int32 ConfigData = 5;

        #endregion
    }

    #endregion
}
