using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenteTo.Helper
{
    /// <summary>
    /// Binding converter that turns true into false and false into true, both ways.
    /// </summary>
    public class BooleanInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
