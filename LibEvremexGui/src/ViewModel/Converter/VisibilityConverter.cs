/*
 * Converts a bound bool to Visible for true and Collapsed for false, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LibEvremexGui.ViewModel.Converter
{
    public class VisibilityConverter : IValueConverter
    {

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if ((bool)value)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
            catch
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws on any call, so two-way bindings cannot use this converter.
            throw new NotImplementedException();
        }

        #endregion
    }
}
