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

        /// <summary>Writes request frames to and reads response frames from the serial port.</summary>
        private readonly SerialPortAdapter _adapter;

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
            _adapter = new SerialPortAdapter(serialPort);
        }


        #endregion Constructors


        #region Methods


        /// <summary>Reads holding registers (function 3).</summary>
        /// <param name="startAddress">The address of the first register.</param>
        /// <param name="numberOfPoints">The number of registers to read.</param>
        /// <returns>The register values.</returns>
        public ushort[] Send03(ushort startAddress, ushort numberOfPoints)
        {
            ushort[] values = null;
            PerformCountedOperation(() => HandleExceptions(() =>
            {
                // The response carries a byte count followed by the register values.
                byte[] response = Exchange(3, Words(startAddress, numberOfPoints), 1 + 2 * numberOfPoints);
                if (response[0] != 2 * numberOfPoints)
                    throw new System.IO.IOException($"Expected {2 * numberOfPoints} data bytes, received {response[0]}.");
                ushort[] result = new ushort[numberOfPoints];
                for (int i = 0; i < numberOfPoints; i++)
                    result[i] = (ushort)(response[1 + 2 * i] << 8 | response[2 + 2 * i]);
                values = result;
            }));
            return values;
        }

        /// <summary>Writes one holding register (function 6).</summary>
        /// <param name="registerAddress">The register address.</param>
        /// <param name="data">The value to write.</param>
        public void Send06(ushort registerAddress, ushort data)
        {
            PerformCountedOperation(() => HandleExceptions(() =>
            {
                // The slave echoes the request.
                byte[] request = Words(registerAddress, data);
                CheckEcho(request, Exchange(6, request, 4));
            }));
        }

        /// <summary>Writes consecutive holding registers (function 16).</summary>
        /// <param name="startAddress">The address of the first register.</param>
        /// <param name="data">The values to write.</param>
        public void Send16(ushort startAddress, ushort[] data)
        {
            PerformCountedOperation(() => HandleExceptions(() =>
            {
                // Start address, quantity, byte count, then the values; the slave echoes the
                // start address and quantity.
                byte[] request = new byte[5 + 2 * data.Length];
                Words(startAddress, (ushort)data.Length).CopyTo(request, 0);
                request[4] = (byte)(2 * data.Length);
                Words(data).CopyTo(request, 5);
                CheckEcho(request, Exchange(16, request, 4));
            }));
        }

        /// <summary>Sends one request frame and reads the response frame.</summary>
        /// <param name="function">The function code.</param>
        /// <param name="data">The request data between function code and CRC.</param>
        /// <param name="responseLength">The length of the response data between function code and CRC.</param>
        /// <returns>The response data between function code and CRC.</returns>
        private byte[] Exchange(byte function, byte[] data, int responseLength)
        {
            byte[] request = new byte[data.Length + 4];
            request[0] = _slaveAddress;
            request[1] = function;
            data.CopyTo(request, 2);
            AppendCrc(request);

            lock (_operationLock)
            {
                // Bytes left over from an earlier, timed out exchange would be taken for the
                // response, so they are dropped first.
                _adapter.DiscardBuffers();
                _adapter.Write(request);

                byte[] header = _adapter.Read(2, timeout);
                // An exception response has the high bit of the function code set and one data
                // byte, the exception code.
                bool isException = header[1] == (function | 0x80);
                byte[] rest = _adapter.Read(isException ? 3 : responseLength + 2, timeout);

                byte[] response = new byte[header.Length + rest.Length];
                header.CopyTo(response, 0);
                rest.CopyTo(response, header.Length);
                ushort received = (ushort)(response[response.Length - 1] << 8 | response[response.Length - 2]);
                ushort calculated = Crc16(response, response.Length - 2);
                if (received != calculated)
                    throw new System.IO.IOException($"Checksums failed to match {received} != {calculated}.");

                if (header[0] != _slaveAddress)
                    throw new System.IO.IOException($"Response from slave {header[0]}, expected slave {_slaveAddress}.");
                if (isException)
                {
                    System.IO.IOException ex = new System.IO.IOException($"Slave {_slaveAddress} answered function {function} with exception code {rest[0]}.");
                    ex.Data.Add("ExceptionCode", rest[0]);
                    throw ex;
                }
                if (header[1] != function)
                    throw new System.IO.IOException($"Response with function {header[1]}, expected function {function}.");

                byte[] result = new byte[responseLength];
                Array.Copy(response, 2, result, 0, responseLength);
                return result;
            }
        }

        /// <summary>Throws when a write response does not echo the start of its request.</summary>
        /// <param name="request">The request data.</param>
        /// <param name="response">The response data.</param>
        private static void CheckEcho(byte[] request, byte[] response)
        {
            for (int i = 0; i < response.Length; i++)
            {
                if (request[i] != response[i])
                    throw new System.IO.IOException("Response does not echo the request.");
            }
        }

        /// <summary>Converts words to big-endian bytes.</summary>
        /// <param name="words">The words.</param>
        /// <returns>Two bytes per word, high byte first.</returns>
        private static byte[] Words(params ushort[] words)
        {
            byte[] bytes = new byte[2 * words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                bytes[2 * i] = (byte)(words[i] >> 8);
                bytes[2 * i + 1] = (byte)words[i];
            }
            return bytes;
        }

        /// <summary>Writes the CRC of all bytes but the last two into the last two, low byte first.</summary>
        /// <param name="frame">The frame.</param>
        private static void AppendCrc(byte[] frame)
        {
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>Calculates the Modbus CRC-16 (polynomial 0xA001, initial value 0xFFFF).</summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="count">The number of bytes from the start to include.</param>
        /// <returns>The CRC.</returns>
        private static ushort Crc16(byte[] bytes, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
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
                        // A port name changed while the port was open could not be applied then.
                        OnSettingsChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(_serialPort.PortName)));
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
                // mismatch throws InvalidCastException, the catch below reports it in Status, and
                // the port keeps its old value.
                switch (propertyName)
                {
                    case nameof(_serialPort.PortName):
                        // SerialPort throws InvalidOperationException when PortName is changed
                        // while open. The catch reports it, and InitConnection applies the new
                        // name before the port opens again.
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
            catch (Exception ex)
            {
                HandleExceptionMessage(ex, 's');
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
