/*
 * Batches configuration changes: each Increment counts one, and once the count reaches batchSize,
 * Apply waits for confirmation, applies, waits again and resets the count.
 */
using System;
using LibEvremex.Sim_Wheel_One.Protocol;

namespace LibEvremex.Sim_Wheel_One.Lib;

public class BatchApply(ISteerConfigurationInterface @interface, int batchSize, TimeSpan timeout)
{
    #region Properties

    private readonly ISteerConfigurationInterface _interface = @interface;

    private readonly int _batchSize = batchSize;

    private readonly TimeSpan _timeout = timeout;

    private int _counter = 0;

    #endregion
    #region Methods


    public void Increment()
    {
        _counter++;
        // Because the test is >=, a batchSize of 0 or 1 applies on every call, and changes below
        // the size stay pending until Apply is called directly.
        if (_counter >= _batchSize)
        {
            Apply();
        }
    }

    public void Apply()
    {
        _interface.AwaitMessageConfirmation(_timeout);
        _interface.Apply();
        _interface.AwaitMessageConfirmation(_timeout);
        _counter = 0;
    }

    #endregion
}
