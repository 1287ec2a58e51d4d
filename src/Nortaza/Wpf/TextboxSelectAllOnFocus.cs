/*
 * Makes every TextBox select all its text when it gains keyboard focus or is double-clicked.
 * TurnOn registers class handlers for the TextBox type, so they cover every instance without
 * per-control wiring. The first click on an unfocused box gives it focus and then swallows the
 * click, so the mouse-down does not collapse the fresh selection into a caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Nortaza.Wpf
{
    public static class TextboxSelectAllOnFocus
    {
        public static void TurnOn()
        {
              EventManager.RegisterClassHandler(typeof(TextBox),
              UIElement.PreviewMouseLeftButtonDownEvent,
              new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
              EventManager.RegisterClassHandler(typeof(TextBox),
              UIElement.GotKeyboardFocusEvent,
              new RoutedEventHandler(SelectAllText));
              EventManager.RegisterClassHandler(typeof(TextBox),
              Control.MouseDoubleClickEvent,
              new RoutedEventHandler(SelectAllText));
        }

        static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            // The click may start on an inner part of the template, so the loop walks up the
            // visual parents until it reaches the TextBox or runs out of parents.
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focussed, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    // Handling the event only on the focusing click leaves later clicks free to
                    // place the caret normally.
                    e.Handled = true;
                }
            }
        }

        static void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
                textBox.SelectAll();
        }
    }
}
