/*
 * Integer moving average over a fixed window of the most recent values.
 */
using System;
using System.Linq;

namespace LibEvremex.Util
{
  public class MovingAverage
  {
    private readonly int[] _buffer;
    private int[] _data;
    private int _divisor;

    public MovingAverage(uint windowSize)
    {
      _data = new int[windowSize];
      _buffer = new int[windowSize];
    }

    public void Add(int value)
    {
      // Shifts the window left by one and places the new value last. With window 3, adding 4 and
      // then 8 gives [0,4,8], a divisor of 2 and a Value of 6.
      Array.Copy(_data, 1, _buffer, 0, _data.Length - 1);
      _buffer[_data.Length - 1] = value;
      _data = _buffer;
      if (_divisor < _data.Length)
        _divisor++;
    }

    public int Value => _divisor == 0 ? 0 : _data.Sum() / _divisor;
  }
}
