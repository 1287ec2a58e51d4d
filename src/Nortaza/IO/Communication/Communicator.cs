/*
 * Base for a device connection whose state is tracked through Status, IsConnected and Counters,
 * each raising PropertyChanged when replaced. ConnectAsync and Disconnect move Status through
 * Connecting/Connected and Disconnecting/Disconnected around the subclass's InitConnection and
 * FinalizeConnection, raising OnConnected or OnDisconnected on success. Subclasses run each device
 * exchange through PerformCountedOperation, which counts it and turns a failure into an error
 * status. Failures replace Status with a message tagged c, d or o by the path they happened in,
 * and are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Nortaza.IO.Communication
{
    public abstract class Communicator : ICommunicator, INotifyPropertyChanged
    {
        protected ApplicationSettingsBase SettingsProvider { get; }
        public event PropertyChangedEventHandler PropertyChanged;
        private List<string> _deviceList = new List<string>();
        private CommCounters _counters = new CommCounters();
        private ConnectionInfo _status = new ConnectionInfo(ConnectionState.Disconnected);
        private bool _canDisconnect = true;
        private bool _isConnected;
        private string _selectedDevice;

        public Communicator(ApplicationSettingsBase settingsProvider)
        {
            SettingsProvider = settingsProvider;
            // Subclasses react to settings changes through OnSettingsChanged; a null settings
            // provider throws here.
            SettingsProvider.PropertyChanged += OnSettingsChanged;
        }

        public CommCounters Counters
        {
            get { return _counters; }
            private set
            {
                _counters = value;
                GenerateEvent("Counters");
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            private set
            {
                _isConnected = value;
                GenerateEvent("IsConnected");
            }
        }

        public event ConnectedEventHandler OnConnected;
        public event DisconnectedEventHandler OnDisconnected;

        public ConnectionInfo Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                GenerateEvent("Status");
            }
        }

        public List<string> DeviceList
        {
            get { return _deviceList; }
            // Only replacing the list raises DeviceList's change event; adding to the current list
            // does not.
            protected set
            {
                _deviceList = value;
                GenerateEvent("DeviceList");
            }
        }

        public string SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                // While connected the assignment is ignored, but the event is still raised, so a
                // binding reads back the device still in use.
                if (!IsConnected)
                    _selectedDevice = value;
                GenerateEvent("SelectedDevice");
            }
        }

        // ==================================================================
        // General
        // ==================================================================
        public async Task ConnectAsync()
        {
            // A second call while the first is still connecting returns at once without waiting
            // for it.
            if (Status.ConnectionState == ConnectionState.Connecting)
                return; //forget it

            // Counters restart from zero on every connect attempt.
            Counters = new CommCounters();
            Status = new ConnectionInfo(ConnectionState.Connecting);
            try
            {
                await InitConnection();
                Status = new ConnectionInfo(ConnectionState.Connected);
                IsConnected = true;
                var onConnected = OnConnected;
                onConnected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // The status shows the failure tagged 'c'; IsConnected keeps its previous value
                // and the exception still reaches the caller.
                HandleExceptionMessage(ex, 'c');
                throw;
            }
        }

        protected abstract Task InitConnection();

        public void Disconnect()
        {
            // A repeated call during a disconnect returns at once.
            if (Status.ConnectionState == ConnectionState.Disconnecting)
                return;
            Status = new ConnectionInfo(ConnectionState.Disconnecting);
            try
            {
                FinalizeConnection();
                Status = new ConnectionInfo(ConnectionState.Disconnected);
                IsConnected = false;
                var onDisconnected = OnDisconnected;
                onDisconnected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                HandleExceptionMessage(ex, 'd');
                throw;
            }
        }

        protected abstract void FinalizeConnection();

        public abstract event EventHandler DeviceInitialized;
        public abstract event EventHandler DeviceDisconnected;

        private static readonly object _operationLock = new object();
        private int accessCounter = 0;

        protected void PerformCountedOperation(Action action)
        {
            // Connecting is allowed so InitConnection can exchange data with the device, and Error
            // so that the next successful exchange can clear it.
            if (Status.ConnectionState != ConnectionState.Connected && Status.ConnectionState != ConnectionState.Connecting && Status.ConnectionState != ConnectionState.Error)
                throw new InvalidOperationException("Communication is disabled. (o)");

            try
            {
                // Tx counts attempts and Rx successes; three good operations and one failed one
                // give Tx 4, Rx 3, Err 1.
                IncTx();
                action?.Invoke();
                IncRx();
                // in case of successful I/O, restore the status from ConnectionState.Error
                if (Status.ConnectionState == ConnectionState.Error)
                    Status = new ConnectionInfo(ConnectionState.Connected);
            }
            catch (Exception e)
            {
                // A failure once a disconnect has begun is dropped silently: Tx stays raised, Err
                // does not, and the caller sees no exception.
                if (Status.ConnectionState == ConnectionState.Disconnecting || Status.ConnectionState == ConnectionState.Disconnected)
                    return;
                IncErr();
                HandleExceptionMessage(e, 'o');
                throw;
            }
        }

        protected void GenerateEvent(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private void IncTx()
        {
            Counters = Counters.IncTx();
        }

        private void IncRx()
        {
            Counters = Counters.IncRx();
        }

        private void IncErr()
        {
            Counters = Counters.IncErr();
        }

        protected void HandleExceptionMessage(Exception e, char methodInfo)
        {
            // An exception can carry a shorter text under Data["ShortMessage"]; otherwise its
            // message is used, so a message "Timeout" from an operation shows as "Timeout (o)".
            if (e.Data.Contains("ShortMessage"))
                Status = new ConnectionInfo($"{e.Data["ShortMessage"]} ({methodInfo})");
            else
                Status = new ConnectionInfo($"{e.Message} ({methodInfo})");
        }

        protected abstract void OnSettingsChanged(object sender, PropertyChangedEventArgs e);
    }
}
