/*
 * Maps a bool binding value to Visibility, using Hidden rather than Collapsed for false so the
 * element keeps its layout space; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace JalviRio.ZalveRex.Rotator.Classes
{
    public class VisibleToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
