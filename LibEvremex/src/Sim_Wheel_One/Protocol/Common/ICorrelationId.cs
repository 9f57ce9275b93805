/*
 * Contracts for a byte-sized correlation id and a source that hands out the next one.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol.Common
{
    public interface ICorrelationId
    {
        byte Value { get; }
    }

    public interface ICorrelationIdProvider
    {
        ICorrelationId GetNextCorrelationId();
    }
}
