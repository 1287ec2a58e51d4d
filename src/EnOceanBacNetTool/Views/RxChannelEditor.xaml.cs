/*
 * Edits the configuration of one receive channel on a gateway through a nested view model that
 * keeps an edited shadow copy beside the gateway's own channel object. The control is bound to
 * that view model and synchronizes the EEP selector with it. Channel selection arrives from a
 * shared selection listener and from the channel-number box, which also reports back through
 * ChangeSelection. The view model's IsEditing changes raise ChannelEditing or ChannelEditingDone
 * and lock the learn-mode controls. Document must be assigned before SelectedChannelListener,
 * because the listener setter reads _gateway and ChannelViewModel.
 */
using EnOceanBacNetTool.Documents;
using Nortaza.Documents;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.ViewModels;
using Nortaza.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EnOceanBacNetTool.Views
{
    public partial class RxChannelEditor : UserControl, IChannelEditor
    {
        #region Prop

        public GatewayDocument Document
        {
            get => this._document;
            set
            {
                this._document = value;
                // The previous gateway's refreshes no longer reach this editor.
                if (this._gateway != null)
                    this._gateway.DataRefreshed -= this.ValuesRefreshed;
                // value.Content is read without a check, so assigning null throws here after
                // _document has already been replaced.
                this._gateway = value.Content;
                this._gateway.DataRefreshed += this.ValuesRefreshed;

                // The old view model is detached so that it can no longer push Eep or IsEditing
                // changes into this control.
                if (this.ChannelViewModel != null)
                {
                    this.ChannelViewModel.PropertyChanged -= this.ViewModelPropertyChanged;
                }
                // A fresh view model is built for every document, so any unsaved edits in the
                // previous one are dropped.
                this.ChannelViewModel = new ConfiguratorViewM(value);
                this.ChannelViewModel.PropertyChanged += this.ViewModelPropertyChanged;

                // The new view model starts from an empty RxChannel, so this resets the selector
                // to that channel's EEP.
                this.RefreshEepSelection();
                this.IsEditing = ChannelViewModel.IsEditing;

                // Bindings switch to the new view model only after its handlers and selector state
                // are in place.
                this.DataContext = this.ChannelViewModel;
            }
        }

        /// <summary>
        /// The setter goes through SetEditingState, which raises the editing events only when the
        /// value really changes.
        /// </summary>
        public bool IsEditing { get => this._isEditing; set => this.SetEditingState(value); }

        public ISelectedChannelListener SelectedChannelListener
        {
            get => this._selectedChannelListener;
            set
            {
                this._selectedChannelListener = value;

                // FirstSelectedChannel is a list index, and -1 means that nothing is selected.
                var firstSelectedChannel = value.FirstSelectedChannel;
                if (firstSelectedChannel > -1)
                {
                    // Adding ChannelOffset turns the list index into a channel number;
                    // SetTargetChannel subtracts it again to find the list entry.
                    this.ChannelViewModel.SetTargetChannel(firstSelectedChannel + this.ChannelOffset);
                    this._gateway.Data.Channels[firstSelectedChannel].DataRefreshed
                        += this.SelectedChannelDataRefreshed;
                }

                // Each assignment adds another handler to the listener's SelectionChanged event.
                SelectedChannelListener.SelectionChanged += (s, e) =>
                {
                    var firstSelectedIndex = SelectedChannelListener.FirstSelectedChannel;
                    // Computed before SetTargetChannel, so it holds the index of the channel shown
                    // until now.
                    var channelIndex = ChannelViewModel.ChannelNumber - ChannelOffset;
                    // Changes raised by this editor itself, where the channel-number box passes
                    // this as sender, are not applied to the view model again.
                    if ((s != this) && (firstSelectedIndex > -1))
                    {
                        this.ChannelViewModel.SetTargetChannel(firstSelectedIndex + this.ChannelOffset);
                        // The per-channel DataRefreshed subscription moves with the selection, so
                        // refreshes are only followed for the channel on display.
                        if (firstSelectedIndex != channelIndex)
                        {
                            // A negative index means no channel was shown before, so there is
                            // nothing to unsubscribe.
                            if (channelIndex > -1)
                            {
                                this._gateway.Data.Channels[channelIndex].DataRefreshed
                                    -= this.SelectedChannelDataRefreshed;
                            }
                            this._gateway.Data.Channels[firstSelectedIndex].DataRefreshed
                                += this.SelectedChannelDataRefreshed;
                        }
                    }

                    // Any valid selection, including one made by this editor, unchecks the
                    // learn-mode box.
                    if (firstSelectedIndex > -1)
                    {
                        this.cb_LRN.IsChecked = false;
                    }
                };
            }
        }

        /// <summary>
        /// The parameterless instance has no gateway or channel data; the Document setter replaces
        /// it before real use.
        /// </summary>
        public ConfiguratorViewM ChannelViewModel { get; private set; } = new ConfiguratorViewM();

        #endregion Prop

        #region Field

        /// <summary>
        /// Channel numbers equal the list index plus this offset; for an offset of k, channel k is
        /// list entry 0.
        /// </summary>
        private readonly int ChannelOffset = Consts.ChannelOffset;

        /// <summary>
        /// Set by GetMessage while it walks the tree, and read by CheckValid.
        /// </summary>
        private string errorMessage = string.Empty;
        private GatewayDocument _document;
        private IEnOceanBacNetGateway _gateway;
        private ISelectedChannelListener _selectedChannelListener;
        private EepSelector _eepSelector;
        private bool _isEditing;
        /// <summary>
        /// Mirrors the learn-mode box so that UseNewDev can check it from any thread without
        /// touching the control.
        /// </summary>
        private bool lrn_checked = false;

        #endregion Field

        public RxChannelEditor()
        {
            InitializeComponent();

            // The selector comes from the XAML; its SelectionChanged feeds EepSelectionChanged.
            this._eepSelector = this.EepSelector_NewDev;
            this._eepSelector.SelectionChanged += EepSelectionChanged;

            // The length limit matches the text conversion utility that the view model's Label
            // setter uses for validation.
            this.TextBox_Label.MaxLength =
                Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils.MaxTextLength;

            // The teach-in button stays hidden until the simulate box is checked.
            this.btn_Lrn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Forwards a new-device report to the view model, which copies that device into the editor
        /// unless auto is set and it is editing or simulating.
        /// </summary>
        public void UseNewDev(IGateway gateway, bool auto)
        {
            // While learn mode is on, a new-device report only clears the learn box, on the UI
            // thread because callers may run elsewhere, and the device is not copied.
            if (this.lrn_checked)
            {
                this.Dispatcher.PassToUIThread(() =>
                {
                    this.cb_LRN.IsChecked = false;
                });
                return;
            }
            ChannelViewModel.UseNewDev(gateway, auto);
        }

        #region Event

        /// <summary>
        /// Raised on the UI thread by SetEditingState when editing starts.
        /// </summary>
        public event EventHandler ChannelEditing;

        /// <summary>
        /// Raised on the UI thread by SetEditingState when editing ends.
        /// </summary>
        public event EventHandler ChannelEditingDone;

        #endregion Event

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names matter here; every other change reaches the UI through
            // bindings alone.
            switch (e.PropertyName)
            {
                case "Eep":
                    this.RefreshEepSelection();
                    return;

                case "IsEditing":
                    this.IsEditing = ChannelViewModel.IsEditing;
                    return;
            }
        }

        /// <summary>
        /// Returns false with a user-facing message for the first problem found: an incomplete EEP
        /// selection, or a validation error under uc_editor. On success the message is empty.
        /// </summary>
        private bool CheckValid(out string message)
        {
            message = "";

            if (this.EepSelector_NewDev.ComboBox_Rorg.SelectedIndex == -1)
            {
                message = "EEP is not selected.";
                return false;
            }

            if (this.EepSelector_NewDev.ComboBox_Func.SelectedIndex == -1)
            {
                message = "EEP is not selected.";
                return false;
            }

            if (this.EepSelector_NewDev.ComboBox_Type.SelectedIndex == -1)
            {
                message = "EEP is not selected.";
                return false;
            }

            if (!IsValid(uc_editor))
            {
                // Uses the recorded error text when there is one, otherwise a generic message.
                if (GetMessage(uc_editor))
                {
                    message = this.errorMessage;
                }
                else
                {
                    message = "Validation error, the input data contains an error.";
                }

                return false;
            }
            return true;
        }

        private void EepSelectionChanged(object sender, EventArgs e)
        {
            var eep = new Eep(
                (byte)this._eepSelector.Rorg,
                (byte)this._eepSelector.Func,
                (byte)this._eepSelector.Type);

            // Skipping an equal EEP stops a loop in which a model change refreshes the selector
            // and the selector writes the same value back. The EEP 0-0-1 is never written to the
            // model.
            if (!this.ChannelViewModel.Eep.Equals(eep)
                && !eep.Equals(new Eep(0, 0, 1)))
            {
                this.ChannelViewModel.Eep = eep;
            }
        }

        /// <summary>
        /// Copies the model's RORG, FUNC and TYPE into the selector on the selector's dispatcher;
        /// Invoke blocks the calling thread until the copy is done.
        /// </summary>
        private void RefreshEepSelection()
        {
            Action action = () =>
            {
                this._eepSelector.Rorg = this.ChannelViewModel.Eep.Rorg;
                if (this._gateway.Data.NewDevice.Func != NewDevice.NotAvailable)
                {
                    this._eepSelector.Func = this.ChannelViewModel.Eep.Func;
                }
                else
                {
                    this._eepSelector.Func = this.ChannelViewModel.Eep.Func;
                }
                if (this._gateway.Data.NewDevice.Type != NewDevice.NotAvailable)
                {
                    this._eepSelector.Type = this.ChannelViewModel.Eep.Type;
                }
                else
                {
                    this._eepSelector.Type = this.ChannelViewModel.Eep.Type;
                }
            };

            if (!this._eepSelector.Dispatcher.CheckAccess())
            {
                this._eepSelector.Dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        private void SelectedChannelDataRefreshed(object ss, DataRefreshedEventArgs ee)
        {
            // Only receive-channel refreshes reload the channel.
            if (ee.EventType == DataRefreshedType.RxChannels)
            {
                // The number is captured before marshaling, so the reload targets the channel
                // shown when the event arrived.
                var chNum = this.ChannelViewModel.ChannelNumber;
                this.Dispatcher.PassToUIThread(() =>
                {
                    // Reloads the gateway's data for the same channel; DisplayData replaces the
                    // shadow copy only when no edit is in progress.
                    this.ChannelViewModel.SetTargetChannel(chNum);
                });
            }
        }

        private void SetButtonsEnabled(bool isEnabled)
        {
            this.btn_Save.IsEnabled = isEnabled;
            this.btn_Cancel.IsEnabled = isEnabled;
        }

        private void ValuesRefreshed(object sender, DataRefreshedEventArgs e)
        {
            // The view model rebuilds its MyID list when the gateway's base ID has changed.
            this.ChannelViewModel.RefreshValues(e);
        }

        #region IEnableEditing

        private void SetEditingState(bool value)
        {
            // Repeated sets with the same value do nothing, so the events fire once per
            // transition.
            if (this._isEditing != value)
            {
                // The flag is updated at once on the calling thread; the events and control
                // changes follow on the UI thread.
                this._isEditing = value;
                this.Dispatcher.PassToUIThread(() =>
                {
                    if (this._isEditing)
                    {
                        this.ChannelEditing?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        this.ChannelEditingDone?.Invoke(this, EventArgs.Empty);
                    }

                    // The learn controls are locked while editing, and entering editing also turns
                    // learn mode off.
                    this.btn_Lrn.IsEnabled = !value;
                    this.cb_LRN.IsEnabled = !value;
                    if (value)
                    {
                        this.cb_LRN.IsChecked = false;
                    }
                });
            }
        }

        #endregion IEnableEditing

        #region Event handler

        /// <summary>
        /// Reverts the shadow copy to the gateway's data; an exception is shown with its inner
        /// message on a second line.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ChannelViewModel.Cancel();
            }
            catch (Exception ex)
            {
                string innerMsg = ex.InnerException == null ? "" : "\n" + ex.InnerException.Message;
                MessageBox.Show(Application.Current.MainWindow,
                    ex.Message + innerMsg, "Cancel",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation reads controls, so it runs on the UI thread before any work moves to
                // the thread pool.
                if (CheckValid(out string msg))
                {
                    await Task.Run(() =>
                    {
                        // Save returns early when CanSave is false. Exceptions thrown inside the
                        // task surface at the await and reach the catch below.
                        ChannelViewModel.Save();
                    });
                }
                else
                {
                    MessageBox.Show(msg, "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                string innerMsg = ex.InnerException == null ? "" : "\n" + ex.InnerException.Message;
                MessageBox.Show(Application.Current.MainWindow,
                    ex.Message + innerMsg, "Save",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rejects typed text without a digit; the pattern is unanchored, so a chunk passes if it
        /// contains at least one digit.
        /// </summary>
        private void TextBox_ChannelNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[0-9]+");
            e.Handled = !regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Clamps the typed channel number into the range from ChannelOffset to RxChannelMax and
        /// reports the matching list index to the selection listener.
        /// </summary>
        private void TextBox_ChannelNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writing the clamped value back raises this handler again with the corrected text,
            // and SelectAll lets the next keystroke replace it.
            void SetChannelDisplay(int value)
            {
                this.TextBox_ChannelNumber.Text = $"{value}";
                this.TextBox_ChannelNumber.SelectAll();
            }

            // Text that does not parse, such as an empty box, changes nothing.
            if (Int32.TryParse(this.TextBox_ChannelNumber.Text, out int chNum))
            {
                // -1 is the no-channel value, and it is left without a selection change.
                if (chNum == -1)
                {
                    return;
                }
                // For example, typing one above RxChannelMax shows RxChannelMax and selects list
                // index RxChannelMax minus ChannelOffset.
                if (chNum > Consts.RxChannelMax)
                {
                    chNum = Consts.RxChannelMax;
                    SetChannelDisplay(chNum);
                }
                else if (chNum < Consts.ChannelOffset)
                {
                    chNum = Consts.ChannelOffset;
                    SetChannelDisplay(chNum);
                }
                this.SelectedChannelListener.ChangeSelection(this, chNum - this.ChannelOffset);
            }
        }

        /// <summary>
        /// The walk follows the logical tree, so elements generated by templates are not checked.
        /// </summary>
        private bool IsValid(DependencyObject obj)
        {
            // The dependency object is valid if it has no errors and all
            // of its children (that are dependency objects) are error-free.
            return !Validation.GetHasError(obj) &&
            LogicalTreeHelper.GetChildren(obj)
            .OfType<DependencyObject>()
            .All(IsValid);
        }

        /// <summary>
        /// Walks the same logical tree as IsValid; an element that reports an error stores its
        /// first error's content in errorMessage and returns true without descending further.
        /// </summary>
        private bool GetMessage(DependencyObject obj)
        {
            bool result = Validation.GetHasError(obj);
            if (result)
            {
                this.errorMessage = Validation.GetErrors(obj).First().ErrorContent.ToString();
            }
            else
            {
                result =
                    LogicalTreeHelper.GetChildren(obj)
                    .OfType<DependencyObject>()
                    .All(GetMessage);
            }
            return result;
        }

        #endregion Event handler

        private async void CheckBox_LRN_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = this.cb_LRN.IsChecked.Value;
            // Set before the command runs, so UseNewDev sees learn mode at once, even if the
            // command later fails.
            this.lrn_checked = isChecked;

            try
            {
                // The command runs on the thread pool so that the UI stays responsive; its return
                // value is not used.
                if (isChecked)
                {
                    await Task.Run(() =>
                    {
                        // Checking sends LearnMode with the channel number; clearing sends
                        // LearnMode with 65535.
                        return this._gateway.SimpleCommand((byte)CmdNO.LearnMode,
                            this.ChannelViewModel.ChannelNumber);
                    });
                }
                else
                {
                    await Task.Run(() =>
                    {
                        return this._gateway.SimpleCommand((byte)CmdNO.LearnMode, 65535);
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures of either command are shown under the title "Set LRN".
                string innerMsg = ex.InnerException == null ? "" : "\n" + ex.InnerException.Message;
                MessageBox.Show(Application.Current.MainWindow,
                    ex.Message + innerMsg, "Set LRN",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void Btn_Lrn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await Task.Run(() =>
                {
                    // The button is visible only in simulation mode. It sends SendTeachIn for the
                    // shown channel.
                    return this._gateway.SimpleCommand((byte)CmdNO.SendTeachIn,
                        this.ChannelViewModel.ChannelNumber);
                });
            }
            catch (Exception ex)
            {
                // A failed teach-in command is shown under the title "Send LRN".
                string innerMsg = ex.InnerException == null ? "" : "\n" + ex.InnerException.Message;
                MessageBox.Show(Application.Current.MainWindow,
                    ex.Message + innerMsg, "Send LRN",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows exactly one learn control: the learn-mode box normally, or the teach-in button
        /// while simulating.
        /// </summary>
        private void ChBox_Simulate_Checked(object sender, RoutedEventArgs e)
        {
            if (this.ChBox_Simulate.IsChecked == true)
            {
                this.cb_LRN.Visibility = Visibility.Hidden;
                this.btn_Lrn.Visibility = Visibility.Visible;
            }
            else
            {
                this.cb_LRN.Visibility = Visibility.Visible;
                this.btn_Lrn.Visibility = Visibility.Hidden;
            }
        }

        #region ViewM

        /// <summary>
        /// Holds the edited shadow copy and the gateway's original channel object. Each editable
        /// setter writes the shadow copy and then, in a finally block, raises PropertyChanged and
        /// sets IsEditing, so a setter that throws still enters editing while its exception
        /// propagates.
        /// </summary>
        public class ConfiguratorViewM : System.ComponentModel.INotifyPropertyChanged
        {
            #region Property

            public int ChannelNumber
            {
                get => this.shadowData.ChannelNumber;
                set
                {
                    try
                    {
                        this.shadowData.ChannelNumber = value;
                        // Points originalData at the gateway's entry for the new number; a number
                        // outside the list throws after the shadow number has already changed.
                        this.originalData = this._gateway.Data.Channels[value - this.ChannelOffset];
                    }
                    finally
                    {
                        this.GenerateEvent("ChannelNumber");
                        this.IsEditing = true;
                    }
                }
            }

            public string Label
            {
                get => this.shadowData.Label;
                set
                {
                    try
                    {
                        // Diacritics are stripped before validation, and a failed validation
                        // leaves the previous label in place.
                        var text = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils.RemoveDiacritism(value);
                        Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils.ValidateTextThrow(text);
                        this.shadowData.Label = text;
                    }
                    finally
                    {
                        this.GenerateEvent("Label");
                        this.IsEditing = true;
                    }
                }
            }

            public string SenderID
            {
                get => this.shadowData.SenderID.ToString();
                set
                {
                    // Text that fails to parse leaves the previous sender ID unchanged.
                    try { this.shadowData.SenderID = EnOceanID.Parse(value); }
                    finally
                    {
                        this.GenerateEvent("SenderID");
                        this.IsEditing = true;
                    }
                }
            }

            public EnOceanID MyID
            {
                get => this.shadowData.MyID;
                set
                {
                    try
                    {
                        this.shadowData.MyID = value;
                    }
                    finally
                    {
                        this.GenerateEvent("MyID");
                        this.IsEditing = true;
                    }
                }
            }

            /// <summary>
            /// Replaced whole by UpdateMyIDItems, which raises PropertyChanged for it.
            /// </summary>
            public IEnumerable<MyIDItem> MyIDItems { get; private set; }

            public Eep Eep
            {
                get => this.shadowData.Eep;
                set
                {
                    try { this.shadowData.Eep = value; }
                    finally
                    {
                        this.GenerateEvent("Eep");
                        this.IsEditing = true;
                    }
                }
            }

            public Manufacturer Manufacturer
            {
                get => this.shadowData.Manufacturer;
                set
                {
                    try { this.shadowData.Manufacturer = value; }
                    finally
                    {
                        this.GenerateEvent("Manufacturer");
                        this.IsEditing = true;
                    }
                }
            }

            public bool IsSimulation
            {
                get => this.shadowData.IsSimulation;
                set
                {
                    try { this.shadowData.IsSimulation = value; }
                    finally
                    {
                        this.GenerateEvent("IsSimulation");
                        this.IsEditing = true;
                    }
                }
            }

            public bool CanCancel
            {
                get => this._canCancel;
                private set
                {
                    _canCancel = value;
                    GenerateEvent("CanCancel");
                }
            }

            public bool CanSave
            {
                get => this._canSave;
                private set
                {
                    _canSave = value;
                    GenerateEvent("CanSave");
                }
            }

            public bool IsEditing
            {
                get => this._isEditing;
                set
                {
                    this._isEditing = value;
                    this.CanCancel = this._isEditing;
                    // CanSave needs an edit in progress, a channel number above -1, and a shadow
                    // configuration that differs from the original; editing a label back to its
                    // old text makes it false again.
                    this.CanSave = this._isEditing
                        && (this.ChannelNumber > -1)
                        && !this.shadowData.ConfigEquals(this.originalData);

                    GenerateEvent("IsEditing");
                }
            }

            #endregion Property

            #region Field

            private readonly GatewayDocument _document;
            private readonly IEnOceanBacNetGateway _gateway;
            private readonly NewDevice newDevice;
            private readonly RxChannel shadowData;
            /// <summary>
            /// Not readonly, because retargeting and ChannelNumber changes point it at another
            /// gateway channel.
            /// </summary>
            private RxChannel originalData;
            private readonly int ChannelOffset = Consts.ChannelOffset;
            private bool _canCancel;
            private bool _canSave;
            private bool _isEditing;
            /// <summary>
            /// The base ID used for the current MyIDItems list; RefreshValues compares it with the
            /// gateway's base ID.
            /// </summary>
            private EnOceanID baseID;

            #endregion Field

            #region Ctor

            /// <summary>
            /// Leaves the gateway and both channel copies null.
            /// </summary>
            public ConfiguratorViewM()
            {
            }

            public ConfiguratorViewM(GatewayDocument document)
            {
                this._document = document;
                this._gateway = document.Content;
                this.newDevice = document.Content.Data.NewDevice;
                // Both copies start as empty channels until SetTargetChannel loads real data.
                this.shadowData = new RxChannel();
                this.originalData = new RxChannel();

                this.UpdateMyIDItems();
            }

            #endregion Ctor

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            #region IChannelEditor

            /// <summary>
            /// Does nothing unless an edit can be cancelled.
            /// </summary>
            public void Cancel()
            {
                if (!this.CanCancel)
                {
                    return;
                }
                // Must come before DisplayData: with IsEditing still true, DisplayData would only
                // change the channel number and keep the edits.
                this.IsEditing = false;
                this.DisplayData(this.originalData);
            }

            public void SetTargetChannel(int chNum)
            {
                // chNum is a channel number, so ChannelOffset is subtracted to find the list
                // entry.
                this.SetOriginalData(this._gateway.Data.Channels[chNum - this.ChannelOffset]);
            }

            public void RefreshValues(DataRefreshedEventArgs e)
            {
                if (e.EventType == DataRefreshedType.RxChannels)
                {
                    // Rebuilding is skipped unless the gateway's base ID differs from the one the
                    // list was built from.
                    if (this.baseID != _gateway.Data.GatewaySettings.BaseID)
                    {
                        this.UpdateMyIDItems();
                    }
                }
            }

            public void Save()
            {
                if (!this.CanSave)
                {
                    return;
                }

                // The memento is recorded before the write, so it holds the gateway's values from
                // before this save.
                this.SaveChannelMemento();

                // Saving marks the channel as assigned if it was not yet.
                if (this.shadowData.IsAssigned == 0)
                {
                    this.shadowData.IsAssigned = 1;
                }
                this._gateway.SaveRxChannel(this.shadowData, this.ChannelNumber);
                this.IsEditing = false;
            }

            public void UseNewDev(IGateway gateway, bool auto)
            {
                if (auto)
                {
                    // Automatic reports never overwrite an edit in progress or a simulated
                    // channel; manual requests skip both checks.
                    if (this.IsEditing) { return; }
                    if (this.shadowData.IsSimulation) { return; }
                }

                // Gateways of any other type are ignored.
                if (gateway is IEnOceanBacNetGateway g)
                {
                    this.UseNewDev(g.Data.NewDevice);
                }
            }

            /// <summary>
            /// Copies the device's sender ID, EEP and manufacturer into the shadow copy and clears
            /// the label, keeping the channel number, MyID and simulation flag, then enters
            /// editing.
            /// </summary>
            public void UseNewDev(NewDevice device)
            {
                this.shadowData.BeginUpdate();

                this.shadowData.Label = "";
                this.GenerateEvent("Label");
                this.shadowData.SenderID = device.SenderID;
                this.GenerateEvent("SenderID");
                this.shadowData.Eep = device.Eep;
                this.GenerateEvent("Eep");
                this.shadowData.Manufacturer = device.Manufacturer;
                this.GenerateEvent("Manufacturer");

                this.shadowData.EndUpdate();
                this.IsEditing = true;
            }

            #endregion IChannelEditor

            #region Helper

            /// <summary>
            /// Outside editing, this copies the number and configuration of data into the shadow
            /// copy and announces every field. During editing it only applies the channel number,
            /// which retargets originalData and keeps the user's edits.
            /// </summary>
            private void DisplayData(RxChannel data)
            {
                if (!this.IsEditing)
                {
                    this.shadowData.BeginUpdate();
                    this.shadowData.ChannelNumber = data.ChannelNumber;
                    this.GenerateEvent("ChannelNumber");

                    this.shadowData.GetConfigFrom(data);
                    this.GenerateEvent("Label");
                    this.GenerateEvent("SenderID");
                    this.GenerateEvent("MyID");
                    this.GenerateEvent("Eep");
                    this.GenerateEvent("Manufacturer");

                    this.GenerateEvent("IsSimulation");
                    this.shadowData.EndUpdate();
                }
                else
                {
                    this.ChannelNumber = data.ChannelNumber;
                }
            }

            private void GenerateEvent(string property) =>
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));

            private void SaveChannelMemento()
            {
                // Copied to a local so the memento stays bound to this channel even if the editor
                // later shows another one.
                var chNum = this.ChannelNumber;
                // The first function clones the gateway's current data for this channel; the
                // second writes a channel back through SaveRxChannel at the same number.
                this._document.SaveValueMemento(d => d.Data.Channels[chNum - this.ChannelOffset].Clone(),
                    (d, ch) =>
                    {
                        d.SaveRxChannel(ch, chNum);
                    });
            }

            private void SetOriginalData(RxChannel data)
            {
                // A null channel throws ArgumentException before anything is displayed.
                this.originalData = data ?? throw new ArgumentException("The argument can't be null.", "data");
                this.DisplayData(data);
            }

            /// <summary>
            /// Builds 130 entries: EURID as ID 0, autoselect as ID 0xFFFFFFFF, then the 128 IDs
            /// from the base ID up. With a base raw value of 0x100, the last entry is 0x17F,
            /// labeled "BaseID+7F".
            /// </summary>
            private void UpdateMyIDItems()
            {
                this.baseID = this._gateway.Data.GatewaySettings.BaseID;
                var list = new List<MyIDItem>();
                MyIDItem item = new MyIDItem() { Text = "EURID", Data = new EnOceanID(0U) };
                list.Add(item);
                item = new MyIDItem() { Text = "autoselect", Data = new EnOceanID(0xffffffff) };
                list.Add(item);
                for (uint i = 0; i < 128; i++)
                {
                    var id = new EnOceanID(this.baseID.RawValue + i);
                    item = new MyIDItem() { Text = $"BaseID+{i:X2}", Data = id };
                    list.Add(item);
                }
                this.MyIDItems = list;
                this.GenerateEvent(nameof(this.MyIDItems));
            }

            #endregion Helper

            #region Inner class

            /// <summary>
            /// Entries compare equal by ID alone, so a list search with Equals matches an entry
            /// even if its text differs.
            /// </summary>
            public class MyIDItem
            {
                public string Text { get; set; }
                public EnOceanID Data { get; set; }

                public override bool Equals(object obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    if (obj.GetType() != typeof(MyIDItem))
                    {
                        return false;
                    }
                    var item = (MyIDItem)obj;
                    return this.Data == item.Data;
                }
            }

            #endregion Inner class
        }

        #endregion ViewM
    }
}
