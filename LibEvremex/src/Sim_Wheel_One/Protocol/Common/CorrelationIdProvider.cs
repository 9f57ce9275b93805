/*
 * Hands out correlation IDs in sequence, starting at 0 unless given a start value, and the lock
 * stops two concurrent calls reading the same current value.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol.Common
{
	public class CorrelationIdProvider : ICorrelationIdProvider
	{
		private readonly object _lock = new object();
		private CorrelationId _id;

		public CorrelationIdProvider(CorrelationId? initialId = null)
		{
			_id = initialId ?? new CorrelationId(0);
		}


		public ICorrelationId GetNextCorrelationId()
		{
			lock (_lock)
			{
				// The current value is returned before advancing, so the first call yields the
				// initial ID.
				var currentId = _id;
				_id = _id.Next();

				return currentId;
			}
		}
	}
}
