/*
 * Hands out consecutive correlation IDs, starting at initialId or 0. The lock makes
 * read-then-advance one step, so concurrent callers get distinct values until the byte wraps after
 * 256 calls.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Protocol.Common;

public class CorrelationIdProvider(CorrelationId? initialId = default) : ICorrelationIdProvider
{
    #region Properties

    private CorrelationId _id = initialId ?? new CorrelationId(0);
    private readonly Object _lock = new object();

    #endregion
    #region Methods

    public ICorrelationId GetNextCorrelationId()
    {
        lock (_lock)
        {
            var result = _id;
            _id = _id.Next();
            return result;
        }
    }

    #endregion
}
