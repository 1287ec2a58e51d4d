/*
 * Maps a Manufacturer enum value to a pack URI for its logo image, for one-way WPF bindings.
 * Convert builds a file name from the numeric code and checks once through TryFindImage whether
 * the application holds that resource. If it does not, Convert falls back to null.png, and it
 * caches the chosen name for each value.
 */
using Nortaza.Gateway.EnOcean;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Nortaza.Wpf.Converters
{
    public class ManufacturerToImageConverter : IValueConverter
    {
        /// <summary>
        /// Pack URI prefix; both the probe and the returned Uri append a file name to it.
        /// </summary>
        private const string path = "pack://application:,,,/EnOceanBacNetTool;component/Images/Manufacturer/";

        /// <summary>
        /// Per-instance cache, filled lazily by Convert. It also stores the null.png fallback, so a
        /// missing image is probed only once.
        /// </summary>
        private readonly Dictionary<Manufacturer, string> fileNameDictionary
            = new Dictionary<Manufacturer, string>();

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value.GetType() != typeof(Manufacturer))
            {
                throw new InvalidOperationException("The value must be a Manufacturer.");
            }

            if (targetType != typeof(ImageSource))
            {
                throw new InvalidOperationException("The target must be an ImageSource but is " + targetType.Name);
            }

            string fileName;
            if (fileNameDictionary.ContainsKey((Manufacturer)value))
            {
                fileName = fileNameDictionary[(Manufacturer)value];
            }
            else
            {
                // Formats the code as at least three upper-case hex digits, e.g. 26 gives
                // 0x01A.png.
                fileName = string.Format("0x{0,0:X3}.png", (int)value);

                if (!TryFindImage(new Uri(path + fileName)))
                {
                    fileName = "null.png";
                }

                fileNameDictionary.Add((Manufacturer)value, fileName);
            }

            return new Uri(path + fileName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private bool TryFindImage(Uri uriResource)
        {
            // Only whether the call throws matters; an exception of any kind means the image is
            // treated as absent.
            try
            {
                Application.GetResourceStream(uriResource);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
