/*
 * Drives ModbusRTUCommunicator end to end against an RtuSlave on a pseudo-terminal pair. Each test
 * gets a fresh slave with address 17 and 1100 registers, points the settings at the slave's
 * master-side link, connects, then checks register traffic, status text and counters. Failure
 * cases come from switching the slave's Mode after connecting, so the connect itself still
 * succeeds.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using Nortaza.IO.Communication;
using Xunit;

namespace EnOceanBacNetTool.Tests.ModbusRtu
{
    /// <summary>
    /// ModbusRTUCommunicator against <see cref="RtuSlave"/> over a socat pseudo-terminal pair.
    /// Needs socat and the ptyioctl LD_PRELOAD library that the test project builds.
    /// </summary>
    public sealed class ModbusRtuCommunicatorTests : IDisposable
    {
        /// <summary>
        /// Address 17 must match SlaveAddress set in the constructor, or the slave reads every
        /// request and never answers.
        /// </summary>
        private readonly RtuSlave _slave = new RtuSlave(17, 1100);
        private readonly ModbusRTUCommunicator _communicator;

        private readonly EnOceanBacNetTool.Properties.Settings settings = new EnOceanBacNetTool.Properties.Settings();

        public ModbusRtuCommunicatorTests()
        {
            _communicator = new ModbusRTUCommunicator(settings);
            // Each assignment raises PropertyChanged, which the communicator maps to its port.
            settings.PortName = _slave.MasterPortName;
            settings.BaudRate = 115200;
            settings.DataBits = 8;
            settings.Parity = Parity.None;
            settings.StopBits = StopBits.One;
            settings.SlaveAddress = 17;
        }

        public void Dispose()
        {
            // Disconnect sits in the try so the slave is disposed even if it throws, which kills
            // socat and deletes the link files.
            try
            {
                _communicator.Disconnect();
            }
            finally
            {
                _slave.Dispose();
            }
        }

        [Fact]
        public async Task ConnectOpensThePortAndReadsOneRegister()
        {
            await _communicator.ConnectAsync();

            Assert.Equal(ConnectionState.Connected, _communicator.Status.ConnectionState);
            // Connecting reads one register, so exactly one received frame is counted.
            Assert.Equal(1, _communicator.Counters.Rx);
        }

        [Fact]
        public async Task PortNameChangedWhileOpenIsReportedAndTakenAtTheNextConnect()
        {
            await _communicator.ConnectAsync();

            // No link exists at the renamed path, so once the new name is taken at the next
            // connect, opening it fails.
            settings.PortName = _slave.MasterPortName + "-renamed";
            Assert.EndsWith("(s)", _communicator.Status.ErrorMessage);

            _communicator.Disconnect();
            await Assert.ThrowsAnyAsync<Exception>(() => _communicator.ConnectAsync());
        }

        [Fact]
        public async Task WritesAndReadRoundTripThroughTheSlaveRegisters()
        {
            await _communicator.ConnectAsync();

            _communicator.Send16(10, new ushort[] { 1, 2, 3 });
            _communicator.Send06(11, 0xBEEF);

            // Function 16 puts 1, 2, 3 in registers 10 to 12, then function 6 overwrites register
            // 11, so reading three from 10 gives 1, 0xBEEF, 3. The slave's array is checked
            // directly as well.
            Assert.Equal(new ushort[] { 1, 0xBEEF, 3 }, _communicator.Send03(10, 3));
            Assert.Equal(0xBEEF, _slave.Registers[11]);
        }

        [Fact]
        public async Task CorruptedCrcIsReportedAsChecksumFailure()
        {
            await _communicator.ConnectAsync();
            // Switched after connecting so the connect read succeeds and only the next reply
            // carries a bad CRC.
            _slave.Mode = SlaveMode.CorruptCrc;

            Assert.Throws<IOException>(() => _communicator.Send03(0, 1));
            Assert.Equal("Checksum failed (o)", _communicator.Status.ErrorMessage);
            Assert.Equal(1, _communicator.Counters.Err);
        }

        [Fact]
        public async Task ExceptionResponseThrowsWithItsCode()
        {
            await _communicator.ConnectAsync();

            // Register 5000 lies beyond the slave's 1100, so it answers with exception code 2,
            // which the communicator puts in the exception's Data.
            var error = Assert.Throws<IOException>(() => _communicator.Send06(5000, 1));
            Assert.Equal((byte)2, error.Data["ExceptionCode"]);
            Assert.Equal(ConnectionState.Error, _communicator.Status.ConnectionState);
        }

        [Fact]
        public async Task NoAnswerIsReportedAsTimeout()
        {
            await _communicator.ConnectAsync();
            // Silent makes the slave consume requests without answering.
            _slave.Mode = SlaveMode.Silent;

            Assert.Throws<TimeoutException>(() => _communicator.Send03(0, 1));
            Assert.Equal("Timeout (o)", _communicator.Status.ErrorMessage);
        }
    }
}
