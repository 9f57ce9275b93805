/*
 * Groups configuration changes: each Increment counts one change, and once the batch size is
 * reached Apply waits for confirmation, tells the interface to apply, waits again and resets the
 * count.
 */
using System;
using LibEvremex.Sim_Wheel_One.Protocol;

namespace LibEvremex.Sim_Wheel_One.Lib
{
	public class BatchApply
	{
            private readonly int _batchSize;
            private readonly ISteerConfigurationInterface _interface;
            private readonly TimeSpan _timeout;
            private int _counter;
		public BatchApply(ISteerConfigurationInterface @interface, int batchSize, TimeSpan timeout)
		{
			_interface = @interface;
			_batchSize = batchSize;
			_timeout = timeout;
			_counter = 0;
		}

		public void Increment()
		{
			_counter++;
			// A batch size of zero or less makes every Increment apply.
			if (_counter >= _batchSize)
			{
				Apply();
			}
		}

		public void Apply()
		{
			// Waiting both before and after Apply keeps it from overlapping pending messages.
			_interface.AwaitMessageConfirmation(_timeout);
			_interface.Apply();
			_interface.AwaitMessageConfirmation(_timeout);
			_counter = 0;
		}
	}
}
