/*
 * Combines the values of a WPF multi-binding into one bool. It returns true as soon as any value
 * is a boxed true, and false otherwise, including for an empty array. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EnOceanBacNetTool.Converters
{
    public class BooleanOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var value in values)
            {
                // Values of other types, such as the string "True", are skipped and not parsed.
                if (value.GetType() == typeof(bool))
                {
                    if ((bool)value)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
