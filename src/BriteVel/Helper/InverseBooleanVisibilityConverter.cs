/*
 * WPF converter that shows an element when the bound boolean is false and collapses it when the
 * boolean is true; converting back is not supported.
 */
namespace BriteVel.Helper
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    
    /// <summary>
    /// Simple visibility converter to support inverse boolean requirements.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Null maps to Collapsed, so only an actual false shows the element. A non-bool value
        /// throws InvalidCastException, and any target type other than Visibility throws
        /// InvalidOperationException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a Visibility");

            return ((value != null) && !(bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
