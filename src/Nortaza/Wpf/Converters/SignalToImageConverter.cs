/*
 * Turns a received signal strength in dBm into one of six signal-bar image paths, for one-way WPF
 * bindings. Convert checks the input, DbmToPercent maps dBm onto a percentage, and
 * SelectImageIndex sorts that percentage into an index from 0 to 5. The constructor stores one
 * path in _images for each index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Nortaza.Wpf.Converters
{
    public class SignalToImageConverter : IValueConverter
    {
        private readonly Dictionary<int, string> _images;

        /// <summary>
        /// Keys 0 to 5 cover every index SelectImageIndex can return, so the lookup in Convert
        /// cannot miss.
        /// </summary>
        public SignalToImageConverter()
        {
            _images = new Dictionary<int, string>();
            _images.Add(0, "/EnOceanBacNetTool;component/Images/Signal/0.png");
            _images.Add(1, "/EnOceanBacNetTool;component/Images/Signal/1.png");
            _images.Add(2, "/EnOceanBacNetTool;component/Images/Signal/2.png");
            _images.Add(3, "/EnOceanBacNetTool;component/Images/Signal/3.png");
            _images.Add(4, "/EnOceanBacNetTool;component/Images/Signal/4.png");
            _images.Add(5, "/EnOceanBacNetTool;component/Images/Signal/5.png");
        }

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value.GetType() != typeof(int))
            {
                throw new InvalidOperationException("The value must be an integer.");
            }

            if (targetType != typeof(ImageSource))
            {
                throw new InvalidOperationException("The target must be an ImageSource but is " + targetType.Name);
            }

            // Returns a relative path string; e.g. -70 dBm gives 60 percent and index 3, so 3.png.
            return _images[SelectImageIndex(DbmToPercent((int)value))];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts Dbm to percent.
        /// </summary>
        /// <param name="signalStrength"></param>
        /// <returns>Percent 1 - 100 for Dbm -1 to -99, 0 for all other values.</returns>
        private int DbmToPercent(int signalStrength)
        {
            if (signalStrength > 0)
            {
                throw new ArgumentOutOfRangeException("signalStrength", "The value must be less then or equals to zero.");
            }

            // From here the value is a positive magnitude; 0 and anything beyond 99 yield 0
            // percent, which selects 0.png.
            signalStrength = -signalStrength;

            if (signalStrength > 99 || signalStrength == 0)
            {
                return 0;
            }

            // Up to 50 dB counts as full strength, and beyond that each dB costs 2 percent, so -51
            // gives 98 and -99 gives 2.
            if (signalStrength > 50)
            {
                signalStrength = (signalStrength * 10 - 500) / 5;
            }
            else
            {
                signalStrength = 0;
            }

            return 100 - signalStrength;
        }

        /// <summary>
        /// Buckets are upper-inclusive: 91–100 gives 5, 66–90 gives 4, 41–65 gives 3, 21–40 gives
        /// 2, 1–20 gives 1, and anything else gives 0.
        /// </summary>
        private int SelectImageIndex(int percent)
        {
            if (percent > 90)
            {
                return 5;
            }

            if (percent > 65)
            {
                return 4;
            }

            if (percent > 40)
            {
                return 3;
            }

            if (percent > 20)
            {
                return 2;
            }

            if (percent > 0)
            {
                return 1;
            }

            return 0;
        }
    }
}
