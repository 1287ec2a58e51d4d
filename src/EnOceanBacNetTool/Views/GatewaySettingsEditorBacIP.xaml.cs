namespace EnOceanBacNetTool.Views
{
    using System.ComponentModel;
    using System.Windows.Controls;

    using Nortaza.Documents;
    using Nortaza.Gateway;
    using Nortaza.Gateway.EnOcean.BacNet;
    using System;
    using EnOceanBacNetTool;
    using static Nortaza.Wpf.Utility;

    /// <summary>
    /// Interaction logic for GatewaySettingsEditorBacIP.xaml
    /// </summary>
    public partial class GatewaySettingsEditorBacIP : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Identifies the gateway document to display and edit.
        /// </summary>
        private IDocument<IEnOceanBacNetGateway> _document;

        /// <summary>
        /// Identifies the gateway associated with this editor.
        /// </summary>
        private IEnOceanBacNetGateway _gateway;

        /// <summary>
        /// Indicates that the values in the editor have been changed.
        /// </summary>
        private bool _changed = false;

        /// <summary>
        /// Called when a property changes a value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the gateway whose settings are displayed.
        /// </summary>
        public IDocument<IEnOceanBacNetGateway> Document
        {
            get
            {
                return _document;
            }
            set
            {
                // Unsubscribe from the old gateway.
                if (_document != null)
                {
                    // _gateway always belongs to the current _document, so the handler is removed
                    // from the gateway it was attached to before either field is replaced.
                    _gateway.DataRefreshed -= ValuesRefreshed;
                }

                _document = value;
                // With no document, _gateway stays null and nothing is loaded. The controls keep
                // whatever they last showed.
                _gateway = null;
                if (_document != null)
                {
                    _gateway = value.Content;

                    // Changes may occur.
                    _gateway.DataRefreshed += ValuesRefreshed;

                    // Loading also clears the changed flag, so switching documents discards
                    // unsaved edits.
                    LoadSettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets the address of the gateway's webpage.
        /// </summary>
        public string Webpage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GatewaySettingsEditorBacIP"/> class.
        /// </summary>
        public GatewaySettingsEditorBacIP()
        {
            this.InitializeComponent();

            // The link stays empty until settings are loaded from a gateway.
            this.Webpage = "";

            // Set sources for comboboxes.
            this.cb_CovMode.ItemsSource =
                Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils.GetEnumElementsFromZeroUp<COV>();
            // Focus and mouse-down together keep the whole number selected when a box is entered
            // by a click. Otherwise the click would move the caret and drop the selection made on
            // focus.
            this.nbox_InstanceNum.GotFocus += this.quickBoxs_Enter;
            this.nbox_InstanceNum.MouseDown += this.quickBoxs_MouseDown;
            this.nbox_Timeout.GotFocus += this.quickBoxs_Enter;
            this.nbox_Timeout.MouseDown += this.quickBoxs_MouseDown;
            this.nbox_NumOfRetries.GotFocus += this.quickBoxs_Enter;
            this.nbox_NumOfRetries.MouseDown += this.quickBoxs_MouseDown;
            this.cb_Repeater.ItemsSource =
                Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils.GetEnumElementsFromZeroUp<Repeater>();
            this.cb_LedIndication.ItemsSource =
                Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils.GetEnumElementsFromZeroUp<LEDIndication>();

            // Set this userControl to use this class to provide data.
            DataContext = this;
        }

        /// <summary>
        /// Handles the change in the underlying values.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">the event arguments.</param>
        private void ValuesRefreshed(object sender, DataRefreshedEventArgs e)
        {
            // Don't mess with any changes that have not been written yet.
            Dispatcher.PassToUIThread(new System.Action(delegate
            {
                // Only configuration changes reload the form, as the MS/TP editor does, so the
                // poll's value refreshes never overwrite a number still being typed.
                // Skip a refresh while the user has unsaved edits. Otherwise the reload would
                // overwrite them. Once they are saved or cancelled, later refreshes show gateway
                // data again.
                if ((e.EventType == DataRefreshedType.ConfigChanged) && !_changed)
                {
                    LoadSettings();
                }
            }));
        }

        /// <summary>
        /// Loads the settings data from the gateway into the controls.
        /// </summary>
        private void LoadSettings()
        {
            // Order matters. Filling the controls raises TextChanged, SelectionChanged and
            // ValueChanged, which mark the editor as changed. SetChanged(false) must come last to
            // undo that.
            InitDisplay();
            DisplayData(_gateway.Data.GatewaySettings);
            SetChanged(false);
        }

        /// <summary>
        /// Adjust editors for the DHCP setting.
        /// </summary>
        /// <param name="useDhcp">The DHCP setting</param>
        private void DHCPAdjustEditors(bool useDhcp)
        {
            tbox_ip.IsEnabled = !useDhcp;
            tbox_sn.IsEnabled = !useDhcp;
            tbox_gw.IsEnabled = !useDhcp;
            tbox_dns.IsEnabled = !useDhcp;
        }

        /// <summary>
        /// Displays data in the controls.
        /// </summary>
        /// <param name="data">The data to display.</param>
        private void DisplayData(GatewaySettings data)
        {
            // Adjust values that might not fit the described range.
            void nbox_setValue(System.Windows.Forms.NumericUpDown nbox, int value)
            {
                try
                {
                    nbox.Value = value;
                }
                catch (Exception)
                {
                    // NumericUpDown throws when a value is outside Minimum..Maximum. nbox.Value
                    // still holds the previous in-range value, so any value above Maximum compares
                    // greater and any below Minimum compares smaller. For example, instance number
                    // 5000000 shows as 4194302, and a timeout of -1 shows as 0.
                    nbox.Value = value > nbox.Value ? nbox.Maximum : nbox.Minimum;
                }
            }

            // DHCP Settings based on GatewaySettings.EnOceanDHCP
            chbox_dhcp.IsChecked = data.UseDHCP;
            DHCPAdjustEditors(data.UseDHCP);

            // IP Settings based on GatewaySettings.EnOceanIP
            tbox_ip.Text = data.SerIPAddr;
            tbox_sn.Text = data.SerSubnetMask;
            tbox_gw.Text = data.SerDefaultGwy;
            tbox_dns.Text = data.SerDNSServer;
            tbox_mac.Text = data.SerMACAddr;

            // Use unchanged address
            Webpage = "http://" + _gateway.Data.GatewaySettings.SerIPAddr;
            GenerateEvent("Webpage");

            // BacNet Settings based on GatewaySettings.BacNetIPGateway
            cb_CovMode.SelectedItem = data.COVMode;
            // The device object ID reflects the stored instance number, not the value being
            // edited, until the edit is saved and reloaded.
            tbox_DeviceObjID.Text = $"({GetDeviceInstID()})";
            nbox_setValue(nbox_InstanceNum, data.InstanceNumber);
            nbox_setValue(nbox_Timeout, data.Timeout);
            nbox_setValue(nbox_NumOfRetries, data.NumOfRetries);
            tbox_Name.Text = data.Name;
            tbox_Location.Text = data.Location;
            tbox_Description.Text = data.Description;

            // EnO Module Settings based on GatewaySettings.EnOceanModule
            cb_Repeater.SelectedItem = data.Repeater;
            tbox_EURID.Text = data.EURID.ToString();
            tbox_BaseID.Text = data.BaseID.ToString();
            cb_LedIndication.SelectedItem = data.LEDIndication;
        }

        /// <summary>
        /// Generates a property changed event.
        /// </summary>
        /// <param name="property">THe name of the changed property.</param>
        private void GenerateEvent(string property)
        {
            // With no subscribers, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Saves data in the controls to the gateway.
        /// </summary>
        private void SaveSettings()
        {
            // Get the values in the UI thread.
            var newData = new GatewaySettings();
            // This method runs on a worker thread from Button_Save_Click. WPF controls may only be
            // read on the UI thread, so all control reads go through the dispatcher.
            Dispatcher.PassToUIThread(new System.Action(
                    () =>
                    {
                        // Values from the DHCP settings.
                        newData.UseDHCP = chbox_dhcp.IsChecked.Value;

                        // Values from the IP settings.
                        newData.SerIPAddr = tbox_ip.Text;
                        newData.SerSubnetMask = tbox_sn.Text;
                        newData.SerDefaultGwy = tbox_gw.Text;
                        newData.SerDNSServer = tbox_dns.Text;
                        newData.SerMACAddr = tbox_mac.Text;

                        // Values from the BacNet settings.
                        newData.COVMode = ConvertItem<COV>(cb_CovMode.SelectedItem);
                        newData.InstanceNumber = (int)nbox_InstanceNum.Value;
                        newData.Timeout = (int)nbox_Timeout.Value;
                        newData.NumOfRetries = (int)nbox_NumOfRetries.Value;
                        newData.Name = tbox_Name.Text;
                        newData.Location = tbox_Location.Text;
                        newData.Description = tbox_Description.Text;

                        // Values from the EnOceanModule settings.
                        newData.Repeater = ConvertItem<Repeater>(cb_Repeater.SelectedItem);
                        newData.LEDIndication = ConvertItem<LEDIndication>(cb_LedIndication.SelectedItem);
                    }));

            // The gateway call runs on the worker thread. Any exception it throws reaches the
            // catch in Button_Save_Click.
            _gateway.SaveGatewaySettings(newData);
        }

        /// <summary>
        /// Sets that changes were made in the displayed data.
        /// </summary>
        /// <param name="changed">
        /// <c>true</c> if changes are to be made.
        /// <c>false</c> if changes are to be cancelled.
        /// </param>
        private void SetChanged(bool changed)
        {
            if (changed)
            {
                // Before the control is loaded, change events come from filling the controls, not
                // from the user. They are ignored so a freshly assigned Document is not shown as
                // edited. Clearing the flag is always allowed.
                if (!this.IsLoaded) return;
            }
            _changed = changed;
            // Save and Cancel are enabled exactly while there are unsaved edits.
            Button_Save.IsEnabled = changed;
            Button_Cancel.IsEnabled = changed;
        }

        /// <summary>
        /// Displays the default settings of the gateway.
        /// </summary>
        private void RestoreDefaultSettings()
        {
            // The defaults are derived from the current settings object. They replace nothing on
            // the gateway until Save.
            var newData = _gateway.Data.GatewaySettings.GetDefaults();
            DisplayData(newData);
        }

        /// <summary>
        /// Restores the display to its initial values.
        /// </summary>
        private void InitDisplay()
        {
            // Values from the BacNet settings.
            tbox_DeviceObjID.Text = "";
            cb_CovMode.SelectedItem = null;
            // Resetting to Minimum keeps each box in range before DisplayData assigns values that
            // may need clamping.
            nbox_InstanceNum.Value = nbox_InstanceNum.Minimum;
            nbox_Timeout.Value = nbox_Timeout.Minimum;
            nbox_NumOfRetries.Value = nbox_NumOfRetries.Minimum;
            tbox_Name.Text = "";
            tbox_Location.Text = "";
            tbox_Description.Text = "";

            // Values from the EnOceanModule settings.
            cb_Repeater.SelectedItem = null;
            tbox_EURID.Text = "";
            tbox_BaseID.Text = "";
            cb_LedIndication.SelectedItem = null;
        }

        /// <summary>
        /// Handles a selection changed event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetChanged(true);
        }

        /// <summary>
        /// Handles a text changed event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void tbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetChanged(true);
        }

        /// <summary>
        /// Handles the changed event;
        /// </summary>
        /// <param name="sender">The sender of the event;</param>
        /// <param name="e">The event arguments.</param>
        private void ChangedEvent(object sender, System.EventArgs e)
        {
            SetChanged(true);
        }

        /// <summary>
        /// Handles a click event on the restore defaults button.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Button_RestoreDefaults_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RestoreDefaultSettings();
            // The defaults are only displayed, not saved. The flag is set explicitly because no
            // change events fire if the defaults equal the values already shown.
            SetChanged(true);
        }

        /// <summary>
        /// Handles a click event on the save button.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void Button_Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (CheckComplete(out var msg))
                {
                    // The save runs off the UI thread so the window stays responsive while the
                    // gateway is written.
                    await System.Threading.Tasks.Task.Run(
                        delegate
                        {
                            SaveSettings();
                        });
                    // This is reached only if the save completes without an exception. On failure,
                    // the edits and the enabled Save button remain so the user can retry.
                    SetChanged(false);
                }
                else
                {
                    System.Windows.MessageBox.Show(msg, "Save",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception ex)
            {
                // The inner exception message is added on its own line only when there is one.
                var innerMsg = ex.InnerException == null ? "" : "\n" + ex.InnerException.Message;
                var mbText = "There is a problem, please try again. \n\n" + ex.Message + innerMsg;
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, mbText, "Save",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Checks if all required fields are completed.
        /// </summary>
        /// <param name="msg">Contains an error message if something is not completed.</param>
        /// <returns>Whether evertything is filled in.</returns>
        private bool CheckComplete(out string msg)
        {
            msg = null;
            return true;
        }

        /// <summary>
        /// Handles a click event on the Cancel button.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel reloads from the gateway. This discards every edit, including restored
            // defaults, and clears the changed flag.
            LoadSettings();
        }

        /// <summary>
        /// Responds to the user control being loaded.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments. </param>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles a checkbox being changed.
        /// </summary>
        /// <param name="sender">THe sender of the event. Should be a CheckBox.</param>
        /// <param name="e">THe event arguments.</param>
        private void chbox_dhcp_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any toggle counts as an edit. The address boxes are then enabled only when DHCP is
            // off.
            ChangedEvent(sender, e);
            if (sender is CheckBox cb)
            {
                DHCPAdjustEditors((bool)cb.IsChecked);
            }
        }

        /// <summary>
        /// Saves whether the last click was with the mouse.
        /// </summary>
        private bool selectByMouse;

        // This workaround is for the situation where you want the text selected to remain when the mouse click occurs.
        private void quickBoxs_Enter(object sender, EventArgs e)
        {
            // Set the field being entered and it's current contents.
            System.Windows.Forms.NumericUpDown field = (System.Windows.Forms.NumericUpDown)sender;
            // Setting selection to just the field, pass the first time through to select the contents.
            field.Select();
            // Setting selection to current contents, pass the second time through to select the contents.
            field.Select(0, field.Text.Length);
            // Set the field select was by the mouse
            selectByMouse = true;
        }
        private void quickBoxs_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Acting appropriately if select by anything other than the mouse happened.
            System.Windows.Forms.NumericUpDown field = (System.Windows.Forms.NumericUpDown)sender;
            // Only the first mouse-down after focus re-selects the text. Later clicks in the same
            // box place the caret normally.
            if (selectByMouse)
            {
                // Select the contents of the field 
                field.Select(0, field.Text.Length);
                // Clear the flag
                selectByMouse = false;
            }
        }
        /// <summary>
        /// This function is necessary because the InstanceNumber shown in the view is not part of 
        /// the settings, but an internal variable. The values are equal until an Ok is pressed.
        /// </summary>
        /// <returns></returns>
        private int GetDeviceInstID() { return _gateway.Data.GatewaySettings.InstanceNumber; }

        /// <summary>
        /// Converts a selected item to the given type.
        /// </summary>
        /// <typeparam name="T">The type to convert to.</typeparam>
        /// <param name="obj">The item to convert.</param>
        /// <returns>The converted item, or the default value if the item is null.</returns>
        internal static T ConvertItem<T>(object obj)
        {
            // A null selection yields default(T), which for an enum is its zero value. A non-null
            // item that is not a boxed T throws InvalidCastException.
            if (obj != null)
            {
                return (T)obj;
            }
            return default(T);
        }
    }
}
