/*
 * Builds and parses the fixed-size 64-byte HID reports of the DisplayDash protocol. Writers lay
 * out a report id, a parameter group (with the top bit set for requests), an optional parameter
 * id, and a payload. StreamPosition names those same offsets for readers, and the nibble helpers
 * split or join packed 4-bit fields.
 */
using System;
using System.IO;

namespace LibEvremex.Sim_DisplayDash.Protocol
{
 public static class Helpers
 {
  private const byte ReportIdDeviceTx = 0x05;
  private const int HidReportSize = 64;

  #region Writers

  /// <summary>
  /// The MemoryStream wraps the fixed buffer and cannot grow. Writing past byte 63 throws
  /// NotSupportedException, and unwritten bytes stay zero.
  /// </summary>
  public static byte[] CreateReport(Action<BinaryWriter> report)
  {
   var buffer = new byte[HidReportSize];
   
   using (var memoryStream = new MemoryStream(buffer))
   {
    using (var binaryWriter = new BinaryWriter(memoryStream))
    {
     report(binaryWriter);   
    }
   }

   return buffer;
  }

  public static byte[] CreateRequest(byte parameterGroup, byte parameterId)
  {
   return CreateReport(report => {
    report.Write(ReportIdDeviceTx);
    // Sets the request flag on the group byte; for example, group 0x02 becomes 0x82.
    report.Write(Flag.MakeRequest(parameterGroup));
    report.Write(parameterId);
   });
  }

  public static byte[] CreateCommand(byte parameterGroup, byte parameterId, Action<BinaryWriter>? payload = null) {
   return CreateReport(report => {
    report.Write(ReportIdDeviceTx);
    report.Write(parameterGroup);
    report.Write(parameterId);
    payload?.Invoke(report);
   });
  }

  /// <summary>
  /// Omits the parameter id, so the payload starts at offset 2, not at StreamPosition.Payload.
  /// </summary>
  public static byte[] CreateCommand(byte parameterGroup, Action<BinaryWriter>? payload = null) {
   return CreateReport(report => {
    report.Write(ReportIdDeviceTx);
    report.Write(parameterGroup);
    payload?.Invoke(report);
   });
  }

  #endregion

  #region Readers

  public static void Read(in byte[] report, Action<BinaryReader>? reader)
  {
   using var memoryStream = new MemoryStream(report);
   using var binaryReader = new BinaryReader(memoryStream);

   reader?.Invoke(binaryReader);
  }

  #endregion

  #region Logging

  public static void DumpRawReport(in string name, in byte[] report)
  {
  }

  #endregion

  #region ByteManipulation

  public static byte GetLowNibble(in byte b)
  {
   return (byte) (b & 0xF);
  }

  public static byte GetHighNibble(in byte b)
  {
   return (byte) ((b >> 4) & 0xF);
  }

  /// <summary>
  /// Expects both arguments in 0..15, because low is ORed in unmasked. For example,
  /// CombineNibbles(0x0A, 0x07) gives 0xA7.
  /// </summary>
  public static byte CombineNibbles(in byte high, in byte low)
  {
   return (byte) ((high << 4) | low);
  }

  #endregion

  public static class Flag
  {
   public const byte IsRequest = 0b1000_0000;

   public static byte MakeRequest(in byte parameterGroup)
   {
    return (byte) (parameterGroup | IsRequest);
   }
  }
  
  public static class StreamPosition
  {
   public const int ReportId = 0x00;
   public const int ParameterGroup = 0x01;
   public const int ParameterId = 0x02;
   public const int Payload = 0x03;
  }
 }
}
