/*
 * Runs a Modbus RTU slave for tests. The constructor starts socat to create two linked
 * pseudo-terminals, opens the slave end as a SerialPort and starts a background thread that reads
 * request frames, reads or updates Registers and writes replies. Mode is shared with the test
 * thread and selects normal replies, replies with an inverted CRC, or none. Dispose stops the
 * thread before closing the port, then kills socat and removes both links.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace EnOceanBacNetTool.Tests.ModbusRtu
{
    /// <summary>How the slave answers.</summary>
    public enum SlaveMode { Normal, CorruptCrc, Silent }

    /// <summary>
    /// A Modbus RTU slave (functions 3, 6 and 16) on one end of a socat pseudo-terminal pair;
    /// the master opens <see cref="MasterPortName"/>.
    /// </summary>
    public sealed class RtuSlave : IDisposable
    {
        private readonly Process _socat;
        private readonly SerialPort _port;
        private readonly Thread _thread;
        private readonly string _slavePortName;
        private volatile bool _stop;

        public RtuSlave(byte address, int registerCount)
        {
            Address = address;
            Registers = new ushort[registerCount];
            // Eight hex characters of a new GUID make the link paths distinct for each instance.
            string link = Path.Combine(Path.GetTempPath(), "modbusrtu-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            _slavePortName = link + "-slave";
            MasterPortName = link + "-master";
            var start = new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={_slavePortName} pty,raw,echo=0,link={MasterPortName}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            _socat = Process.Start(start);
            // socat's -d -d log goes to the redirected stderr. Reading it with an empty handler
            // keeps the pipe drained, so socat does not block on a full pipe.
            _socat.ErrorDataReceived += (s, e) => { };
            _socat.BeginErrorReadLine();
            try
            {
                // socat creates the links asynchronously, so this polls up to 100 times at 50 ms,
                // five seconds in all. If the links are still missing, Open throws and the catch
                // disposes.
                for (int i = 0; i < 100 && !(File.Exists(_slavePortName) && File.Exists(MasterPortName)); i++)
                    Thread.Sleep(50);
                _port = new SerialPort(_slavePortName, 9600) { ReadTimeout = 50 };
                _port.Open();
            }
            catch
            {
                // Here _thread is still null, which the null-conditional calls in Dispose allow
                // for.
                Dispose();
                throw;
            }
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public byte Address { get; }
        public ushort[] Registers { get; }
        public string MasterPortName { get; }
        /// <summary>
        /// Volatile because the test thread sets it while Serve reads it.
        /// </summary>
        public volatile SlaveMode Mode;

        private void Serve()
        {
            try
            {
                while (true)
                {
                    byte[] head = ReadExact(2);
                    // Functions 3 and 6 have four data bytes; 16 has five plus the values.
                    byte[] data = ReadExact(head[1] == 16 ? 5 : 4);
                    // For 16 the fifth data byte is the byte count, for example 6 for three
                    // registers, and that many value bytes follow.
                    if (head[1] == 16)
                        data = Concat(data, ReadExact(data[4]));
                    ReadExact(2); // CRC, not checked: the master under test is the one checking.
                    // Requests for another address, or in Silent mode, are still read in full, so
                    // the next request starts at the right byte.
                    if (head[0] == Address && Mode != SlaveMode.Silent)
                        Answer(head[1], data);
                }
            }
            catch (Exception)
            {
                // Stopped, or a bad request: the slave falls silent and the test sees a timeout.
            }
        }

        private void Answer(byte function, byte[] data)
        {
            // For 3 and 16, n is the register count; for 6 it is the value to write, so the check
            // below counts one register then. Example: function 6 at 5000 with 1100 registers
            // fails, since 5001 > 1100.
            int start = data[0] << 8 | data[1], n = data[2] << 8 | data[3];
            byte[] body;
            if (start + (function == 6 ? 1 : n) > Registers.Length)
            {
                // Illegal data address: an exception response carries only the code.
                function |= 0x80;
                body = new byte[] { 2 };
            }
            else switch (function)
            {
                case 3:
                    body = new byte[1 + 2 * n];
                    body[0] = (byte)(2 * n);
                    for (int i = 0; i < n; i++)
                    {
                        body[1 + 2 * i] = (byte)(Registers[start + i] >> 8);
                        body[2 + 2 * i] = (byte)Registers[start + i];
                    }
                    break;
                case 6:
                    Registers[start] = (ushort)n;
                    body = data;
                    break;
                // For 16, values start after the byte count at data[5], high byte first. The reply
                // echoes the start and count.
                default:
                    for (int i = 0; i < n; i++)
                        Registers[start + i] = (ushort)(data[5 + 2 * i] << 8 | data[6 + 2 * i]);
                    body = new[] { data[0], data[1], data[2], data[3] };
                    break;
            }
            byte[] frame = Concat(new[] { Address, function }, body);
            ushort crc = Crc16(frame);
            if (Mode == SlaveMode.CorruptCrc)
                crc ^= 0xFFFF;
            // Modbus sends the CRC low byte first.
            frame = Concat(frame, new[] { (byte)crc, (byte)(crc >> 8) });
            _port.Write(frame, 0, frame.Length);
        }

        private byte[] ReadExact(int n)
        {
            byte[] buffer = new byte[n];
            // Loops until n bytes have arrived and swallows the 50 ms read timeouts. Only _stop
            // ends the wait, with an OperationCanceledException that Serve catches to end the
            // thread.
            for (int got = 0; got < n;)
            {
                if (_stop)
                    throw new OperationCanceledException();
                try
                {
                    got += _port.Read(buffer, got, n - got);
                }
                catch (TimeoutException)
                {
                }
            }
            return buffer;
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] result = new byte[a.Length + b.Length];
            a.CopyTo(result, 0);
            b.CopyTo(result, a.Length);
            return result;
        }

        private static ushort Crc16(byte[] bytes)
        {
            // Modbus CRC-16: start at 0xFFFF, xor each byte into the low bits and shift eight
            // times, xoring 0xA001 whenever a 1 bit falls out.
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        public void Dispose()
        {
            _stop = true;
            // Joins before Close so the reader thread is not left reading a closed port; the join
            // waits at most two seconds.
            _thread?.Join(2000);
            _port?.Close();
            if (!_socat.HasExited)
                _socat.Kill();
            _socat.WaitForExit(2000);
            _socat.Dispose();
            // Killed, socat leaves its links behind.
            File.Delete(_slavePortName);
            File.Delete(MasterPortName);
        }
    }
}
