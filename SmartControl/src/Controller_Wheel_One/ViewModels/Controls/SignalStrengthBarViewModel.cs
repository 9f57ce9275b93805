using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace SmartControl.Controller_Wheel_One.ViewModels.Controls
{
    /// <summary>
    /// viewmodel for a <see cref="SignalStrengthBar"/> class
    /// </summary>
    public class SignalStrengthBarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// RSSI quality values in dBm
        /// </summary>
        private static class RssiQuality
        {
            /// <summary>
            /// Thresholds are compared with a strict &gt;, so a reading equal to a threshold falls
            /// into the lower step: -44 dBm gives 5, while -45 and -46 give 4.
            /// </summary>
            public const int Excellent = -45;
            public const int Good = -58;
            public const int Mediocre = -69;
            public const int Poor = -78;
        }

        /// <summary>
        /// Minimal signal strength, 0 or off
        /// </summary>
        private static readonly int MinSignalStrength = 0;

        /// <summary>
        /// Maximum possible signal strength, 5 or excellent
        /// </summary>
        private static readonly int MaxSignalStrength = 5;

        /// <summary>
        /// _bars starts all false and is only filled once SignalStrength is first set.
        /// </summary>
        private int _signalStrength = MinSignalStrength;
        private readonly bool[] _bars = new bool[MaxSignalStrength];

        /// <summary>
        /// Constructor
        /// </summary>
        public SignalStrengthBarViewModel() { }

        /// <summary>
        /// Updates the rssi as reported by the device
        /// </summary>
        public void UpdateRssi(int rssi)
        {
            // Always yields 1 to 5, never 0. For example, -60 dBm is not above -58 but is above
            // -69, giving 3. Readings at or below -78 give 1.
            SignalStrength = rssi > RssiQuality.Excellent ? 5 :
                             rssi > RssiQuality.Good      ? 4 :
                             rssi > RssiQuality.Mediocre  ? 3 :
                             rssi > RssiQuality.Poor      ? 2 : 1;
        }

        /// <summary>
        /// INotifyPropertyChanged impl.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for a given property.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Current signal strength
        /// </summary>
        public int SignalStrength
        {
            get => _signalStrength;
            private set
            {
                // There is no equality check, so every call raises all three notifications even
                // when the level is unchanged.
                if (value < MinSignalStrength)
                    value = MinSignalStrength;

                if (value > MaxSignalStrength)
                    value = MaxSignalStrength;

                _signalStrength = value;

                // Bar i is set when i < strength, so strength 3 sets indices 0 to 2 and leaves
                // indices 3 and 4 false.
                for(var i = 0; i < MaxSignalStrength; ++i)
                    _bars[i] = i < _signalStrength;

                OnPropertyChanged(nameof(SignalStrength));
                // The same array is changed in place and has no change events of its own, so this
                // notification is the only signal its bindings receive.
                OnPropertyChanged(nameof(Bars));
                OnPropertyChanged(nameof(SignalColor));
            }
        }

        /// <summary>
        /// Specifies the current color, based on <see cref="SignalStrength"/>
        /// </summary>
        public Brush SignalColor
        {
            // Builds a new brush on each read: 4 to 5 is green, 3 is yellow-green, 1 to 2 is dark
            // orange and 0 is red. Since UpdateRssi never yields 0, red shows only before the
            // first update.
            get =>
                new SolidColorBrush(
                        SignalStrength >= 4 ? Colors.Green :
                        SignalStrength >= 3 ? Colors.YellowGreen :
                        SignalStrength >= 1 ? Colors.DarkOrange :
                                              Colors.Red
                );
        }

        /// <summary>
        /// Collection of bars that need to be visible, to represent the <see cref="SignalStrength"/> value
        /// </summary>
        public bool[] Bars => _bars;
    }
}
