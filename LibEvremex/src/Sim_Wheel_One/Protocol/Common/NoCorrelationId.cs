/*
 * An ICorrelationId whose Value throws whenever it is read.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Protocol.Common
{
	public struct NoCorrelationId : ICorrelationId
	{
		public byte Value => throw new ArgumentException("Correlation ID not set");
	}
}
