/*
 * Correlation ID with no value: reading Value always throws ArgumentException.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol.Common;

public struct NoCorrelationId : ICorrelationId
{
    #region Properties

    public byte Value => throw new System.ArgumentException("Correlation ID not set");

    #endregion
}
