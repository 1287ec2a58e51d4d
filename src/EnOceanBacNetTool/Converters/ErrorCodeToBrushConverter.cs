/*
 * Turns an ErrorCode into a background brush for WPF bindings: light green for Ok, white for
 * Normal and None, and light red for every other code. The three brushes are built once and
 * frozen, so all bindings share the same instances. Input of another type, or a target type other
 * than Brush, throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Nortaza.Gateway.EnOcean.BacNet;

namespace EnOceanBacNetTool.Converters
{
    public class ErrorCodeToBrushConverter : IValueConverter
    {
        public static readonly Brush clErr;
        public static readonly Brush clOk;
        public static readonly Brush clNormal;

        static ErrorCodeToBrushConverter()
        {
            clErr = new SolidColorBrush(Color.FromRgb(255, 215, 215));
            clOk = new SolidColorBrush(Color.FromRgb(215, 255, 215));
            clNormal = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            // Frozen brushes are read-only and can be used from any thread; changing one
            // afterwards throws.
            clErr.Freeze();
            clOk.Freeze();
            clNormal.Freeze();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.GetType() != typeof(ErrorCode))
            {
                throw new InvalidOperationException($"The input type must be {typeof(ErrorCode).FullName} but is {value.GetType().FullName}.");
            }
            // The comparison is exact, so a target property typed as SolidColorBrush or object
            // throws here.
            if (targetType != typeof(Brush))
            {
                throw new InvalidOperationException($"The target type must be {typeof(Brush).FullName} but is {targetType.FullName}.");
            }

            if (value.GetType() == typeof(ErrorCode))
            {
                switch ((ErrorCode)value)
                {
                    case ErrorCode.Ok: return clOk;
                    case ErrorCode.Normal: return clNormal;
                    case ErrorCode.None: return clNormal;
                }
            }

            return clErr;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
