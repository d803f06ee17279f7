using System;
using System.Globalization;
using System.Windows.Data;

namespace I3CHub.Converter
{
    /// <summary>
    /// RadioIntConverter
    /// </summary>
    public class RadioIntConverter : IValueConverter
    {
        //Convert source to target
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameter comes from XAML as a string and is parsed on every call; value must be a
            // boxed int or the cast throws.
            if ((int)value == (int.Parse(parameter.ToString())))
                return true;
            return false;
        }

        /// <summary>
        /// convert Back target to source
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a checked button writes back its parameter, as an int.
            return value != null && value.Equals(true) ? int.Parse(parameter.ToString()) : Binding.DoNothing;
        }
    }
}
