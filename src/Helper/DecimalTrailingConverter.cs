/*
 * Display converter for decimals: whole values drop trailing zeros, others show two places;
 * ConvertBack returns its input unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenteTo.Helper
{
    public class DecimalTrailingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The division strips scale, so 5.00 shows as 5, while 2.5 becomes 2.50.
            if ((decimal)value % 1M == 0)
                return (decimal)value / 1.0000000000000000000000000000M;
            else
                return System.Convert.ToDecimal(string.Format("{0:F2}", (decimal)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
