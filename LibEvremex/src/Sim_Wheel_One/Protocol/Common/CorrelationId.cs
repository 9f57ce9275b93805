/*
 * Immutable one-byte ID; Next returns the next higher value and wraps 255 to 0.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol.Common
{
	public readonly struct CorrelationId : ICorrelationId
	{
		public byte Value { get; }

		public CorrelationId(byte value)
		{
			Value = value;
		}


		public CorrelationId Next()
		{
			return new CorrelationId((byte)(Value + 1)); // Roll over on overflow
		}

		public override string ToString() => $"CorrelationId[={Value}]";
	}
}
