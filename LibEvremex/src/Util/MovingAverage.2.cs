/*
 * Keeps the last windowSize integers in a left-shifting array and reports their truncated mean
 * over the values received so far.
 */
namespace LibEvremex.Util
{
    using System;
    using System.Linq;

    public class MovingAverage
    {
        private int[] _data;
        private readonly int[] _buffer;
        private int _divisor;

        public MovingAverage(uint windowSize)
        {
            _data = new int[windowSize];
            _buffer = new int[windowSize];
        }

        public void Add(int value)
        {
            Array.Copy(_data,
                1,
                _buffer,
                0,
                _data.Length - 1);

            _buffer[_data.Length - 1] = value;
            // From the first Add on, _data and _buffer are the same array; Array.Copy handles the
            // overlapping shift.
            _data = _buffer;

            //New data points only get taking into account once the array has been filled once
            if (_divisor < _data.Length) _divisor++;
        }

        /// <summary>
        /// Unfilled slots hold zero, so dividing by the count gives a partial mean: window 3 with
        /// adds 4 and 5 holds [0,4,5], and 9/2 gives 4.
        /// </summary>
        public int Value => _divisor == 0 ? 0 : (_data.Sum() / _divisor);
    }
}
