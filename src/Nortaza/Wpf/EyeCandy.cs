/*
 * Defines an attached property named Image that holds an ImageSource on any element, with a
 * default of null. GetImage and SetImage are the static accessors that WPF markup uses for it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nortaza.Wpf
{
    public static class EyeCandy
    {
        public static readonly DependencyProperty ImageProperty;

        public static ImageSource GetImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(EyeCandy.ImageProperty);
        }

        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(EyeCandy.ImageProperty, value);
        }

        /// <summary>
        /// The property is registered once here, before either accessor can read or write it.
        /// </summary>
        static EyeCandy()
        {
            EyeCandy.ImageProperty =
                DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(EyeCandy), new FrameworkPropertyMetadata((object)null));
        }
    }

    
}
