/*
 * WPF value converter that turns a bound value into a boolean: false when the value is null or is
 * the empty-string literal, and true for anything else.
 */
using System;
using System.Windows.Data;

namespace PrintService.Model
{
    public class NamePrinterConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == "" || value == null)
            {
                return false;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "aaa";
        }

        #endregion
    }
}
