using System;
using System.IO.Ports;

namespace Nortaza.IO.Communication
{
    /// <summary>
    /// Writes whole frames to a <see cref="SerialPort"/> and reads an exact number of bytes
    /// within a time limit.
    /// </summary>
    public class SerialPortAdapter
    {
        #region Fields
        /// <summary>The wrapped serial port; it is opened and closed by its owner.</summary>
        private readonly SerialPort _serialPort;
        #endregion Fields

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="SerialPortAdapter"/> class.</summary>
        /// <param name="serialPort">The serial port.</param>
        public SerialPortAdapter(SerialPort serialPort)
        {
            _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        }

        #endregion Constructors

        #region Methods

        /// <summary>Drops whatever is still waiting in the input and output buffers.</summary>
        public void DiscardBuffers()
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
        }

        /// <summary>Writes a whole frame.</summary>
        /// <param name="frame">The frame.</param>
        public void Write(byte[] frame)
        {
            _serialPort.Write(frame, 0, frame.Length);
        }

        /// <summary>Reads exactly <paramref name="count"/> bytes.</summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="timeout">Milliseconds allowed for all of them.</param>
        /// <returns>The bytes read.</returns>
        /// <exception cref="TimeoutException">The bytes did not all arrive in time.</exception>
        public byte[] Read(int count, int timeout)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            while (offset < count)
            {
                // Each read waits only for the time that is left, so the limit holds for the
                // whole frame and not for each chunk.
                int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                    throw new TimeoutException($"Received {offset} of {count} bytes within {timeout} ms.");
                _serialPort.ReadTimeout = left;
                offset += _serialPort.Read(buffer, offset, count - offset);
            }
            return buffer;
        }

        #endregion Methods
    }
}
