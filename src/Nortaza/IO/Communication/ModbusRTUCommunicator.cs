using System;
using System.Configuration;
using System.Threading.Tasks;
using System.IO.Ports;

namespace Nortaza.IO.Communication
{
    /// <summary>
    /// This class creates a connection using Modbus RTU method.
    /// </summary>
    public sealed class ModbusRTUCommunicator : Communicator, Gateway.IO.IModbusMaster
    {
        #region Fields
        /// <summary>The serial port used for communication.</summary>
        private readonly SerialPort _serialPort;

        private readonly object _operationLock = new object();

        /// <summary>
        /// Starts at 1 and is replaced from the SlaveAddress setting.
        /// </summary>
        private byte _slaveAddress = 1;
        #endregion Fields

        private const int timeout = 1000;
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="ModbusRTUCommunicator"/> class.</summary>
        /// <param name="settingsProvider">The settings provider.</param>
        public ModbusRTUCommunicator(ApplicationSettingsBase settingsProvider) : this(settingsProvider,new SerialPort())
        {

        }

        /// <summary>Initializes a new instance of the <see cref="ModbusRTUCommunicator"/> class.</summary>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <param name="serialPort">The serial port.</param>
        public ModbusRTUCommunicator(ApplicationSettingsBase settingsProvider, SerialPort serialPort) : base(settingsProvider)
        {
            // This class opens the port in InitConnection and closes it in FinalizeConnection.
            _serialPort = serialPort;
            SerialPortAdapter adapter = new SerialPortAdapter(serialPort);
        }


        #endregion Constructors


        #region Methods


        public ushort[] Send03(ushort startAddress, ushort numberOfPoints)
        {
            return new ushort[0];
        }

        public void Send06(ushort registerAddress, ushort data)
        {
        }

        public void Send16(ushort startAddress, ushort[] data)
        {
        }


        #region Communication

        /// <summary>Init connection and test the timeout for response.</summary>
        /// <returns>A Task.</returns>
        protected override async Task InitConnection()
        {
            {
                    // Any failure closes the port again, including a failed read after a
                    // successful Open, so the next attempt can open it.
                    try
                    {
                        _serialPort.Open();
                        // One-register read right after opening; an exception here closes the
                        // port.
                        Send03(timeout, 1);
                    }
                    catch (Exception)
                    {
                        _serialPort.Close();                      
                        throw;
                    }
            }
        }

        /// <summary>Finalize the connection.</summary>
        protected override void FinalizeConnection()
        {
            // SerialPort.Close on a port that is not open does nothing, so this may run more than
            // once.
            _serialPort.Close();
        }
        #endregion Communication
        #endregion Methods

        #region EventHandlers

        /// <summary>Raised when any settings change.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            void Test(object property, string propertyName)
            {
            }

            try
            {
                // Settings are matched to SerialPort property names through nameof, so a setting
                // under any other name is silently ignored.
                string propertyName = e.PropertyName;

                // Each cast unboxes, so the stored setting must have exactly the target type. A
                // mismatch throws InvalidCastException, the catch below swallows it, and the port
                // keeps its old value.
                switch (propertyName)
                {
                    case nameof(_serialPort.PortName):
                        // SerialPort throws InvalidOperationException when PortName is changed
                        // while open. The catch swallows it, so the new name is not applied.
                        _serialPort.PortName = (string)SettingsProvider[propertyName];
                        Test(_serialPort.PortName, propertyName);
                        break;

                    case nameof(_serialPort.BaudRate):
                        _serialPort.BaudRate = (int)SettingsProvider[propertyName];
                        Test(_serialPort.BaudRate, propertyName);
                        break;

                    case nameof(_serialPort.DataBits):
                        _serialPort.DataBits = (int)SettingsProvider[propertyName];
                        Test(_serialPort.DataBits, propertyName);
                        break;

                    case nameof(_serialPort.Parity):
                        _serialPort.Parity = (Parity)SettingsProvider[propertyName];
                        Test(_serialPort.Parity, propertyName);
                        break;

                    case nameof(_serialPort.StopBits):
                        _serialPort.StopBits = (StopBits)SettingsProvider[propertyName];
                        Test(_serialPort.StopBits, propertyName);
                        break;

                    // SlaveAddress has no SerialPort counterpart, so its name is a literal.
                    case "SlaveAddress":
                        _slaveAddress = (byte)SettingsProvider[propertyName];
                        Test(_slaveAddress, propertyName);
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion EventHandlers

        #region Exception handling
        /// <summary>Wraps action exceptions and adds additional data.</summary>
        /// <param name="action">The action to be performed.</param>
        private void HandleExceptions(Action action)
        {
            // Tags checksum and timeout errors with a ShortMessage entry, then rethrows the same
            // exception with its stack trace intact.
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                if (ex is System.IO.IOException)
                {
                    // Matching is on message text, so only IOExceptions containing this exact
                    // phrase are tagged. Other IOExceptions pass through unchanged.
                    if (ex.Message.IndexOf("Checksums failed to match") != -1)
                    {
                        ex.Data.Add("ShortMessage", "Checksum failed");
                    }
                }
                else if (ex is TimeoutException)
                {
                    ex.Data.Add("ShortMessage", "Timeout");
                }

                throw;
            }
        }

        #region ICommunicator Members

        public override event EventHandler DeviceInitialized;
        public override event EventHandler DeviceDisconnected;

        #endregion

        #endregion Exception handling


    }
}
