/*
 * Maps the bound value to null when it is a ComboBox and to one shared non-null placeholder
 * otherwise, so a binding can tell the two cases apart; only one-way conversion exists.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace EnOceanBacNetTool.Converters
{
    public class ComboBoxItemIsSelectedConverter : IValueConverter
    {
        private static readonly object _notNull = new object();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ComboBox)
            {
                return null;
            }

            return _notNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
