/*
 * Builds and reads fixed 64-byte HID reports. Every Create method writes report ID 0x05 and a
 * parameter group, setting bit 7 of the group byte for requests, then optionally a parameter ID, a
 * correlation ID and a caller-written payload. Bytes left unwritten stay zero. Read wraps a
 * received report in a BinaryReader for a caller-supplied parsing action, the nibble helpers split
 * and join half-bytes, and the dump methods print reports as hex on the console.
 */
using System;
using System.IO;
using LibEvremex.Model;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Protocol.Common
{
	public static class ReportHelpers
	{
		private const byte ReportIdDeviceTx = 0x05;
		/// <summary>
		/// Writing more than 64 bytes throws, because a MemoryStream built over an existing array
		/// cannot grow.
		/// </summary>
		private const int HidReportSize = 64;

		public static byte[] CreateReport(Action<BinaryWriter> report)
		{
			// A new array is zero-filled, which is the padding after the written bytes.
			var buffer = new byte[HidReportSize];

			using (var stream = new MemoryStream(buffer))
			using (var writer = new BinaryWriter(stream))
			{
				report(writer);
			}

			// The full 64-byte buffer is returned, not trimmed to what the action wrote.
			return buffer;
		}

		/// <summary>
		/// Shortest request: report ID, group with the request bit, parameter ID, and nothing else.
		/// </summary>
		public static byte[] CreateRequest(byte parameterGroup, byte parameterId)
		{
			return CreateReport(report =>
			{
				report.Write(ReportIdDeviceTx);
				// Example: group 0x12 is written as 0x92.
				report.Write(Flag.MakeRequest(parameterGroup));
				report.Write(parameterId);
			});
		}

		public static byte[] CreateRequest(EParameterGroup parameterGroup, byte parameterId,
		                                   ICorrelationId correlationId, Action<BinaryWriter>? payload = null)
		{
			return CreateRequest((byte)parameterGroup, parameterId, correlationId, payload);
		}

		public static byte[] CreateCommand(EParameterGroup parameterGroup, byte parameterId,
		                                   ICorrelationId correlationId, Action<BinaryWriter>? payload = null)
		{
			return CreateCommand((byte)parameterGroup, parameterId, correlationId, payload);
		}

		public static byte[] CreateRequest(byte parameterGroup, byte parameterId,
		                                   ICorrelationId correlationId, Action<BinaryWriter>? payload = null)
		{
			return CreateReport(report =>
			{
				report.Write(ReportIdDeviceTx);
				report.Write(Flag.MakeRequest(parameterGroup));
				report.Write(parameterId);
				// A NoCorrelationId makes this line throw, so the report is never built.
				report.Write(correlationId.Value);
				payload?.Invoke(report);
			});
		}

		public static byte[] CreateCommand(byte parameterGroup, byte parameterId,
		                                   ICorrelationId correlationId, Action<BinaryWriter>? payload = null)
		{
			return CreateReport(report =>
			{
				report.Write(ReportIdDeviceTx);
				// Commands write the group byte as given, without the request bit.
				report.Write(parameterGroup);
				report.Write(parameterId);
				report.Write(correlationId.Value);
				payload?.Invoke(report);
			});
		}

		public static byte[] CreateCommand(byte parameterGroup, byte parameterId,
		                                   Action<BinaryWriter>? payload = null)
		{
			return CreateReport(report =>
			{
				report.Write(ReportIdDeviceTx);
				report.Write(parameterGroup);
				report.Write(parameterId);
				payload?.Invoke(report);
			});
		}

		/// <summary>
		/// Only report ID and group are written here, so the payload starts at offset 2, not at
		/// StreamPosition.Payload.
		/// </summary>
		public static byte[] CreateCommand(byte parameterGroup, Action<BinaryWriter>? payload = null)
		{
			return CreateReport(report =>
			{
				report.Write(ReportIdDeviceTx);
				report.Write(parameterGroup);
				payload?.Invoke(report);
			});
		}

		public static void Read(in byte[] report, Action<BinaryReader>? reader)
		{
			using (var stream = new MemoryStream(report))
			using (var binaryReader = new BinaryReader(stream))
			{
				// A null action just opens and disposes the streams.
				reader?.Invoke(binaryReader);
			}
		}

		public static void DumpRawReport(in string name, in BinaryReader reader, int length = HidReportSize)
		{
			// Rewinding makes the dump start at byte 0 no matter how far parsing has read;
			// ReadBytes returns fewer bytes if the stream is shorter than length.
			reader.BaseStream.Position = 0;
			DumpRawReport(name, reader.ReadBytes(length));
		}

		public static void DumpRawReport(in string name, in byte[] report)
		{
			Console.Write("<[" + name + "] ");
			for (var i = 0; i < report.Length; i++)
			{
				// Each byte prints as two uppercase hex digits, space-separated, with no trailing
				// space.
				Console.Write($"{report[i]:X2}" + (i < report.Length - 1 ? " " : string.Empty));
			}

			Console.WriteLine(">");
		}

		/// <summary>
		/// Example: 0xA7 gives low 0x7 and high 0xA; CombineNibbles(0xA, 0x7) rebuilds 0xA7.
		/// </summary>
		public static byte GetLowNibble(in byte b) => (byte)(b & 0x0f);
		public static byte GetHighNibble(in byte b) => (byte)((b >> 4) & 0x0f);
		/// <summary>
		/// A low value above 0x0F would overlap the high nibble's bits.
		/// </summary>
		public static byte CombineNibbles(in byte high, in byte low) => (byte)((high << 4) | low);

		public static class Flag
		{
			public const byte IsRequest = 0x80;
			public static byte MakeRequest(in byte parameterGroup) => (byte)(parameterGroup | IsRequest);
		}

		public static class StreamPosition
		{
			// Binary Stream Offsets
			public const int ReportId = 0x00; // 0x05-ReportTx | 0x06-ReportRx | 0x0F-FactoryReset | 0x70-Reboot
			public const int ParameterGroup = 0x01;
			public const int ParameterId = 0x02;

			public const int CorrelationId =
				0x03; // Optional: reflected by the receiving device to correlate requests and responses

			public const int Payload = 0x03; // HAS to be the number where the payload data starts

			// Only needed by the DaisySerializer or if raw bytes are overwritten
			public const int ConfigProfile = 0x04;
			public const int ConfigData = 0x05;
		}
	}
}
