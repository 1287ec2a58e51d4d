/*
 * Lists the attached HID devices that match one vendor and product ID as numbered entries in a
 * port combo box, and ties connection commands to device events. All instances share a static
 * refresh event: each subscribes at construction and then raises it once, so creating a control,
 * or running UpdatePorts on any one, makes each subscribed control query the devices again. The
 * shared communicator's property changes, device arrivals and device removals are passed to the UI
 * thread. Arrivals and removals run Connect and Disconnect on the main window. Unloading drops the
 * communicator subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Device.Net;
using Nortaza.Wpf;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EnOceanBacNetTool.Views
{
    /// <summary>
    /// ConnectionControl.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectionControl : UserControl
    {
        private bool _canConnectAppearance = false;

        private readonly Nortaza.IO.Communication.ICommunicator _communicator = App.CurrentApp.Communicator;
        private readonly EnOceanBacNetTool.Properties.Settings settings = App.CurrentApp.SettingsProvider;
        /// <summary>
        /// Static, so one event is shared by every ConnectionControl, and raising it from any
        /// instance reaches every subscribed one.
        /// </summary>
        private static event EventHandler<EventArgs> PortListUpdateQuery;


        public ConnectionControl()
        {
            InitializeComponent();
            DataContext = _communicator;
            _communicator.PropertyChanged += PropChanged;
            ComboBox_Ports.DataContext = _communicator;
            // Subscribes through WeakEventHandler instead of with a direct handler, and this
            // subscription is not among those dropped on Unloaded. The handler calls this
            // instance's UpdatePorts.
            PortListUpdateQuery += new EventHandler<EventArgs>(new Nortaza.Blena.WeakEventHandler<EventArgs>(delegate (object s, EventArgs e) { this.UpdatePorts(); }).Handler);


            // Call once
            SynchronizePortLists();

            EventHandler deviceInitialized = delegate (object s, EventArgs e)
            {
                // WPF windows and commands belong to the UI thread, so the work is handed to this
                // control's Dispatcher.
                Nortaza.Wpf.Utility.PassToUIThread(Dispatcher, () =>
                {
                    CustomCommands.Connect.Execute(null, Application.Current.MainWindow);
                });
            };
            EventHandler deviceDisconnected = delegate (object s, EventArgs e)
            {
                Nortaza.Wpf.Utility.PassToUIThread(Dispatcher, () =>
                {
                    CustomCommands.Disconnect.Execute(null, Application.Current.MainWindow);
                });
            };
            _communicator.DeviceInitialized += deviceInitialized;
            _communicator.DeviceDisconnected += deviceDisconnected;
            // The communicator lives as long as the app, so a closed window's control lets go of
            // it; else each one would stay alive and run Connect again at every arrival.
            Unloaded += delegate
            {
                _communicator.PropertyChanged -= PropChanged;
                _communicator.DeviceInitialized -= deviceInitialized;
                _communicator.DeviceDisconnected -= deviceDisconnected;
            };
        }

        ~ConnectionControl()
        {
        }

        /// <summary>
        /// A DeviceList change swaps the port box over to the communicator's own list. An
        /// IsConnected change makes WPF query CanExecute again, which switches Connect and
        /// Disconnect and, through CanUpdatePorts, enables or disables the port box.
        /// </summary>
        private void PropChanged(object sender, PropertyChangedEventArgs e)
        {
            Nortaza.Wpf.Utility.PassToUIThread(Dispatcher, () =>
            {
                switch (e.PropertyName)
                {


                    case "DeviceList":
                        ComboBox_Ports.ItemsSource = _communicator.DeviceList;
                        break;
                    case "IsConnected":
                        CommandManager.InvalidateRequerySuggested();
                        break;
                }
            });
        }


        /// <summary>
        /// Called from CanExecute handlers here and in the settings window. Besides answering, it
        /// enables the port box only while not connected.
        /// </summary>
        public bool CanUpdatePorts()
        {
            var canConnect = !_communicator.IsConnected;
            ComboBox_Ports.IsEnabled = canConnect;
            return canConnect;
        }


        private async Task<List<IDevice>> GetDevicesAsync()
        {
            // Only HID devices with this vendor ID and product ID are returned.
            var filterDeviceDefinitions = new List<FilterDeviceDefinition> { new FilterDeviceDefinition { DeviceType = DeviceType.Hid, VendorId = 0x0483, ProductId = 0x5750 } };
            return await DeviceManager.Current.GetDevicesAsync(filterDeviceDefinitions);
        }
        
        // Updates the list of connected HID devices
        private async void UpdatePorts()
        {
            // As async void, this gives callers no task, and the list changes only after the query
            // finishes. Entries are labels only ("Device 1", "Device 2" and so on, in the order
            // returned), and the device objects are not kept.
            var devices = await GetDevicesAsync();
            var ports = new List<string>();

            int deviceIdx = 0;
            foreach (var device in devices)
            {
                deviceIdx++;
                ports.Add(string.Format("Device {0}", deviceIdx));
            }

            ComboBox_Ports.ItemsSource = ports;

            // Selects the first device, or clears the selection when none was found.
            if (ports.Count > 0)
                ComboBox_Ports.SelectedIndex = 0;
            else
                ComboBox_Ports.SelectedIndex = -1;
        }
        
        // Asks all connection controls to update their port lists
        private void SynchronizePortLists()
        {
            // Raised without a null check. The constructor adds a handler before the first call.
            PortListUpdateQuery(this, EventArgs.Empty);
        }

        public bool CanConnectAppearance 
        { 
          // Reads and writes the port box's IsEnabled, so the getter also reflects what
          // CanUpdatePorts last set.
          get {return ComboBox_Ports.IsEnabled;}
          set {  
                ComboBox_Ports.IsEnabled = value;
                _canConnectAppearance = value;
              }
        }

        // CommandBindings -----------------------------------------------------
        private void CommandBindingUpdatePorts_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanUpdatePorts();
        }

        private void CommandBindingUpdatePorts_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Refreshes the list of every subscribed control, not just this one. The query is
            // asynchronous, so the drop-down can open and take focus before the new entries
            // arrive.
            SynchronizePortLists();
            ComboBox_Ports.IsDropDownOpen = true;
            ComboBox_Ports.Focus();
        }
    }
}
