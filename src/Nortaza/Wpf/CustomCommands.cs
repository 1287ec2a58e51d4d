using System.Windows.Input;

namespace Nortaza.Wpf
{
    /// <summary>A set of command bindings that are specific to this application.</summary>
    public static class CustomCommands
    {
        /// <summary>Binding for creating a new file.</summary>
        public static readonly RoutedUICommand NewFile =
            new RoutedUICommand
            (
                 "_New",
                "NewFile",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.N, ModifierKeys.Control) }
            );

        /// <summary>Binding for opening a file.</summary>
        public static readonly RoutedUICommand OpenFile =
            new RoutedUICommand
            (
                "_Open...",
                "OpenFile",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.O, ModifierKeys.Control) }
            );

        /// <summary>Binding for saving a file.</summary>
        public static readonly RoutedUICommand SaveFile =
            new RoutedUICommand
            (
                "_Save",
                "SaveFile",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control) }
            );

        /// <summary>Binding for saving a file under a different name.</summary>
        public static readonly RoutedUICommand SaveFileAs =
            new RoutedUICommand
            (
            "Save _As...",
            "SaveFileAs",
            typeof(CustomCommands),
            new InputGestureCollection
                {
                    new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)
                }
            );

        /// <summary>Binding for exiting the application.</summary>
        public static readonly RoutedUICommand Exit =
            new RoutedUICommand
            (
            "_Exit",
            "Exit",
            typeof(CustomCommands),
            new InputGestureCollection { new KeyGesture(Key.F4, ModifierKeys.Alt) }
            );

        /// <summary>Binding for undoing an action.</summary>
        public static readonly RoutedUICommand Undo =
            new RoutedUICommand
            (
                "_Undo",
                "Undo",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.Z, ModifierKeys.Control) }
            );

        /// <summary>Binding for redoing an action.</summary>
        public static readonly RoutedUICommand Redo =
            new RoutedUICommand
            (
                "_Redo",
                "Redo",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.Y, ModifierKeys.Control) }
            );

        /// <summary>Binding for copying an item to the clipboard.</summary>
        public static readonly RoutedUICommand Copy =
            new RoutedUICommand
            (
                "_Copy",
                "Copy",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.C, ModifierKeys.Control) }
            );

        /// <summary>Binding for cutting an item to the clipboard.</summary>
        public static readonly RoutedUICommand Cut =
            new RoutedUICommand
            (
                "_Cut",
                "Cut",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.X, ModifierKeys.Control) }
            );

        /// <summary>Binding for pasting from the clipboard.</summary>
        public static readonly RoutedUICommand Paste =
            new RoutedUICommand
            (
                "_Paste",
                "Paste",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.V, ModifierKeys.Control) }
            );

        /// <summary>Binding for deleting an item.</summary>
        public static readonly RoutedUICommand Delete =
            new RoutedUICommand
            (
                "_Delete",
                "Delete",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.Delete) }
            );

        /// <summary>Binding for connecting</summary>
        public static readonly RoutedUICommand Connect =
            new RoutedUICommand
            (
                "_Connect",
                "Connect",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.F3) }
            );

        /// <summary>Binding for disconnecting.</summary>
        public static readonly RoutedUICommand Disconnect =
            new RoutedUICommand
            (
                "_Disconnect",
                "Disconnect",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.F4) }
            );

        /// <summary>Binding for running configuration manager</summary>
        public static readonly RoutedUICommand CommunicationSettings =
            new RoutedUICommand
            (
                "Communication _Settings...",
                "CommunicationSettings",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.F11) }
            );

        /// <summary>Binding for running debug interface</summary>
        public static readonly RoutedUICommand DebugInterface =
            new RoutedUICommand
            (
                "_Debug Interface",
                "DebugInterface",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.F11, ModifierKeys.Control) }
            );

        /// <summary>Binding for running Template Editor</summary>
        public static readonly RoutedUICommand TemplateEditor =
            new RoutedUICommand
            (
                "_Templates",
                "TemplateEditor",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.T, ModifierKeys.Control) }
            );

        /// <summary>Binding for viewing Manual</summary>
        public static readonly RoutedUICommand ShowManual =
            new RoutedUICommand
            (
                "View _Help...",
                "ShowManual",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.F1) }
            );

        /// <summary>Binding for updating ports</summary>
        public static readonly RoutedUICommand UpdatePorts =
            new RoutedUICommand
            (
                "_Update ports",
                "UpdatePorts",
                typeof(CustomCommands),
                new InputGestureCollection { new KeyGesture(Key.F5) }
            );
    }
}
