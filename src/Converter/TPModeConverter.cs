/*
 * Two WPF value converters. PageIndexConverter turns an int page index into a label, showing
 * "Page: N/A " for -1, and passes edited values back unchanged. TPModeConverter checks a radio
 * button when the bound mode equals the converter parameter, and writes the parameter back only
 * when a button becomes checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace I3CHub.Converter
{

    public class PageIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed int; any other value type throws.
            if ((int)value == -1)
                return "Page: N/A " ;
            // {0:X0} formats uppercase hex with no padding, so 16 becomes "Page : 10".
            return String.Format("Page : {0:X0}", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
    /// <summary>
    /// TPModeConverter
    /// </summary>
    public class TPModeConverter : IValueConverter
    {
        //Convert source to target
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            return value == null ? default(bool?) : value.Equals(parameter);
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
            // Unchecking returns Binding.DoNothing, so the source keeps the mode of the button
            // that is now checked.
            return value != null && value.Equals(true)
                ? parameter
                    : Binding.DoNothing;
        }
    }
}
