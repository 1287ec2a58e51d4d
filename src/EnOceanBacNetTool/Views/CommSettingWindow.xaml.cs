/*
 * Shows and edits the serial link settings. The constructor fills the baud rate, data bit, parity,
 * stop bit and slave address choices, binds the window to the shared settings object and binds the
 * counters panel to the shared communicator. Settings are saved as the window closes. Connect,
 * Disconnect and port refresh are not carried out here: they are passed on to the main window or
 * to the embedded connection control.
 */
using Nortaza.IO.Communication;
using Nortaza.Wpf;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;

namespace EnOceanBacNetTool.Views
{
	/// <summary>
	/// CommSettingWindow.xaml 的交互逻辑
	/// </summary>
	public partial class CommSettingWindow : Window
	{
		private static int[] SupportedBaudrates = new int[] { 1200, 1800, 2400, 4800, 7200, 9600, 14400, 19200, 28800, 38400, 56000, 57600, 76800, 115200, 128000, 230400 };
		private static int[] DataBitsItems = new int[] { 5, 6, 7, 8 };
		private static StopBits[] StopBitsItems = new StopBits[] { StopBits.One, StopBits.Two };

		private bool canAutoClose = false;

		private readonly ICommunicator communicator = App.CurrentApp.Communicator;
		private readonly EnOceanBacNetTool.Properties.Settings settings = App.CurrentApp.SettingsProvider;

		public CommSettingWindow()
		{
			InitializeComponent();
			ComboBox_BaudRate.ItemsSource = SupportedBaudrates;
			ComboBox_DataBits.ItemsSource = DataBitsItems;
			ComboBox_Parity.ItemsSource = Nortaza.Blebla.EnumExtensions.GetEnumValues(Parity.None);
			ComboBox_StopBits.ItemsSource = StopBitsItems;
			// Slave addresses 1 through 247 (0xF7). The byte loop stops before 0xF8, so the
			// counter never wraps.
			for (byte i = 1; i < 0xF8; i++)
			{
				ComboBox_SlaveAddress.Items.Add(i);
			}

			DataContext = settings;
			CommCounters.DataContext = communicator;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
            // Saving on Closing covers every way the window can shut, including the close button,
            // which only calls Close.
            settings. Save();
		}

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

		private void CheckBoxIsUsb_Checked(object sender, RoutedEventArgs e)
		{
			// USB mode writes fixed link values straight into the shared settings object, and they
			// reach disk with the save on closing.
			settings.BaudRate = 115200;
			settings.DataBits = 8;
			settings.Parity = Parity.None;
			settings.StopBits = StopBits.One;
			settings.SlaveAddress = 1;
		}

		#region CommandBindings
		private void CommandBindingAlways_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		private void CommandBindingUpdatePorts_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// CanUpdatePorts also enables or disables the control's port box as a side effect of
			// this query.
			e.CanExecute = connectionControl.CanUpdatePorts();
		}
		private void CommandBindingUpdatePorts_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The command is forwarded only when the window itself is the original source;
			// otherwise this handler does nothing.
			if (sender == e.OriginalSource)
				CustomCommands.UpdatePorts.Execute(null, connectionControl);
		}
		private void CommandBindingConnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Connect and Disconnect are enabled opposite each other by the communicator's
			// IsConnected flag.
			e.CanExecute = !communicator.IsConnected;
		}
		private void CommandBindingConnect_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CustomCommands.Connect.Execute(null, Application.Current.MainWindow);
		}
		private void CommandBindingDisconnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = communicator.IsConnected;
		}
		private void CommandBindingDisconnect_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CustomCommands.Disconnect.Execute(null, Application.Current.MainWindow);
		}
		#endregion
    }
}
