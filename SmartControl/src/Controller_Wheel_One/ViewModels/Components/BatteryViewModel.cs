using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.ViewModels.Components
{
    /// <summary>
    /// View model for a <see cref="BatteryView"/>.
    /// </summary>
    public class BatteryViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ObservableValue<BatteryInfo> _batteryInfo;

        /// <summary>
        /// INotifyPropertyChanged impl.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="batteryInfo">observable reference to a <see cref="BatteryInfo"/> structure that contains the current batterystate</param>
        public BatteryViewModel(ObservableValue<BatteryInfo> batteryInfo)
        {
            // A null batteryInfo fails on the Observe call below. BatteryIcon and BatteryInfoText
            // stay null until the handler first runs.
            _batteryInfo = batteryInfo;
            // No reference to this observer is kept. Dispose removes it by building another one
            // from the same method.
            var observer = new ObservableValue<BatteryInfo>.Observer(HandleBatteryInfoChanged);
            _batteryInfo.Observe(ref observer);
        }

        /// <summary>
        /// Handles tooling needed to update the battery icon and information text
        /// </summary>
        private void HandleBatteryInfoChanged(in BatteryInfo batteryInfo)
        {
            UpdateBatteryIcon(batteryInfo);
            UpdateBatteryText(batteryInfo);
        }

        /// <summary>
        /// Updates the icon that represents the current state
        /// </summary>
        private void UpdateBatteryIcon(in BatteryInfo batteryInfo)
        {
            // A null value gets its own glyph and an empty text. Bands are 10 points wide down to
            // 10, then 5 to 9, then below 5. Each band has a charging and a non-charging code
            // point, and any status other than Charging takes the latter. For example, 85% while
            // charging picks the charging value of the >= 80 band, and anything above 100 stays in
            // the >= 90 band.
            var icon = (batteryInfo == null ? 0xE996 :  // if null, then plugged in, but battery disconnected?
                     batteryInfo.BatteryPercentage >= 90 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xEA93 : 0xE83F) :
                     batteryInfo.BatteryPercentage >= 80 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE83E : 0xE859) :
                     batteryInfo.BatteryPercentage >= 70 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE862 : 0xE858) :
                     batteryInfo.BatteryPercentage >= 60 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE861 : 0xE857) :
                     batteryInfo.BatteryPercentage >= 50 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE860 : 0xE856) :
                     batteryInfo.BatteryPercentage >= 40 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE85F : 0xE855) :
                     batteryInfo.BatteryPercentage >= 30 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE85E : 0xE854) :
                     batteryInfo.BatteryPercentage >= 20 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE85D : 0xE853) :
                     batteryInfo.BatteryPercentage >= 10 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE85C : 0xE852) :
                     batteryInfo.BatteryPercentage >= 5 ? (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE85B : 0xE851) :
                                                         (batteryInfo.BatteryStatus == EBatteryStatus.Charging ? 0xE85A : 0xE850)
            );

            // Every listed value lies outside the surrogate range, so ConvertFromUtf32 returns a
            // single-character string here.
            BatteryIcon = char.ConvertFromUtf32(icon);

            OnPropertyChanged(nameof(BatteryIcon));
        }

        /// <summary>
        /// Updates the information text
        /// </summary>
        private void UpdateBatteryText(in BatteryInfo batteryInfo)
        {
            if (batteryInfo == null)
            {
                BatteryInfoText = string.Empty;
            }
            else
            {
                // The percentage is printed as given, so 85 while charging becomes "85%
                // (charging)".
                BatteryInfoText = string.Format("{0}%", batteryInfo.BatteryPercentage);
                if (batteryInfo.BatteryStatus == EBatteryStatus.Charging)
                    BatteryInfoText += " (charging)";
            }
            // Raised on both branches, so a null value also clears the text in the view.
            OnPropertyChanged(nameof(BatteryInfoText));
        }


        /// <summary>
        /// An icon that represents the current battery status
        /// </summary>
        public string BatteryIcon { get; private set; }

        /// <summary>
        /// A textual representation of the battery
        /// </summary>
        public string BatteryInfoText { get; private set; }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for a given property.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Deregister event handlers
        /// </summary>
        public void Dispose()
        {
            var observer = new ObservableValue<BatteryInfo>.Observer(HandleBatteryInfoChanged);
            _batteryInfo.RemoveObserver(ref observer);
        }
    }
}
