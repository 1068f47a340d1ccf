/*
 * WPF binding converter that shows an element when the bound value is false or null and collapses
 * it when the value is true. It only converts from source to target.
 */
namespace BriteVel.Helper
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a Visibility target is accepted, and any other target type throws.
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a boolean");

            // Null counts as false and so gives Visible, while a non-null value that is not a bool
            // throws on the cast.
            return (bool)(value != null && ((bool)value == true)) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
