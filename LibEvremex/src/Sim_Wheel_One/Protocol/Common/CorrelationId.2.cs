/*
 * Immutable one-byte correlation ID. Next returns a new instance one higher, wrapping from 255
 * back to 0.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Protocol.Common;

public readonly struct CorrelationId(byte value) : ICorrelationId
{
    #region Properties

    public Byte Value { get; } = value;

    #endregion
    #region Methods

    public CorrelationId Next() => new CorrelationId((Byte)(Value + 1));

    public override String ToString() => $"CorrelationId[={Value}]";

    #endregion
}
