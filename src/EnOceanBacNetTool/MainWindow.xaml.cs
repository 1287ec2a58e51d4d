using EnOceanBacNetTool.Documents;
using EnOceanBacNetTool.ViewModels;
using EnOceanBacNetTool.Views;
using Nortaza.ViewModels;
using Nortaza.Wpf;
using System;
using System.Windows;
using System.Windows.Input;

namespace EnOceanBacNetTool
{
    /// <summary>
    /// The start window. Document builds the views for a gateway document and joins them; the
    /// window's command bindings connect, disconnect and edit the channels.
    /// </summary>
    public partial class MainWindow : Window
    {
        private GatewayDocument _document;
        private RxChannelsVM rxChannelsVM;
        private RxChannelEditor editor;

        public MainWindow()
        {
            InitializeComponent();
            // App.InitData does not push the first document to the window, so it is read here.
            Document = App.CurrentApp.Document;

            var communicator = App.CurrentApp.Communicator;
            Bind(CustomCommands.Connect, () => !communicator.IsConnected, Connect);
            Bind(CustomCommands.Disconnect, () => communicator.IsConnected, communicator.Disconnect);
            Bind(CustomCommands.CommunicationSettings, () => true, () => new CommSettingWindow { Owner = this }.ShowDialog());
            // The edit commands go to the channel list, which reads the shared selection.
            Bind(CustomCommands.Copy, () => rxChannelsVM.CanCopy, () => rxChannelsVM.Copy());
            Bind(CustomCommands.Cut, () => rxChannelsVM.CanCut, () => rxChannelsVM.Cut());
            Bind(CustomCommands.Paste, () => rxChannelsVM.CanPaste, () => rxChannelsVM.Paste());
            Bind(CustomCommands.Delete, () => rxChannelsVM.CanDelete, () => rxChannelsVM.Delete());
            Bind(CustomCommands.Undo, () => rxChannelsVM.CanUndo, () => rxChannelsVM.Undo());
            Bind(CustomCommands.Redo, () => rxChannelsVM.CanRedo, () => rxChannelsVM.Redo());
        }

        /// <summary>
        /// Builds new channel, editor and new-device views for the document; the gateway settings
        /// and the telegram log switch to it.
        /// </summary>
        internal GatewayDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                var listener = new SelectedChannelListener();
                // The editor needs its document before its selection listener.
                var editor = new RxChannelEditor { Document = value, SelectedChannelListener = listener };
                rxChannelsVM = new RxChannelsVM(value) { SelectedChannelListener = listener, ChannelEditor = editor };
                ChannelsHost.Content = new RxChannelsView(rxChannelsVM);
                EditorHost.Content = this.editor = editor;

                var newDeviceVM = new NewDeviceVM(value);
                newDeviceVM.NewDeviceFound += (s, e) => editor.UseNewDev(value.Content, true);
                NewDeviceHost.Content = new NewDeviceViewer(newDeviceVM);

                GatewaySettingsView.Document = value;
                TelegramLogView.Gateway = value.Content;
            }
        }

        private void Bind(ICommand command, Func<bool> canExecute, Action executed)
        {
            CommandBindings.Add(new CommandBinding(command, (s, e) => executed(), (s, e) => e.CanExecute = canExecute()));
        }

        private async void Connect()
        {
            try
            {
                await App.CurrentApp.Communicator.ConnectAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, App.CurrentApp.AboutProvider.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ButtonUseNewDevice_Click(object sender, RoutedEventArgs e)
        {
            editor.UseNewDev(_document.Content, false);
        }
    }
}
