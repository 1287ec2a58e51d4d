// Stand-in for the gateway hardware, an EnOcean-to-BACnet gateway on USB HID (vendor 0x0483,
// product 0x5750), which is a device and not rebuilt here. It answers Modbus PDUs (functions 3, 6
// and 16) from a register memory laid out as RegisterMap describes, runs the commands of its
// command register, and PlayTelegram plays a received radio telegram as a sensor's sending would.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Device.Net;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using static Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.RegisterMap;

namespace Hid.Net.Windows
{
    public sealed class SimulatedGateway : IDevice
    {
        private const int NoChannel = 65535;
        private const byte IllegalFunction = 1, IllegalAddress = 2, IllegalValue = 3;
        private const int MaxReadCount = 31;

        private readonly ushort[] registers = new ushort[0x10000];
        private readonly DateTime?[] lastTelegram = new DateTime?[Consts.RxChannelMax];
        private int learnChannel = NoChannel;
        private bool isOpen;

        public SimulatedGateway()
        {
            registers[InfoGatewayType] = (ushort)GatewayType.EO_BAC_IP;
            new ushort[] { 3, 1, 0, 2, 4, 1 }.CopyTo(registers, InfoHWVersion);
            WriteUInt32(registers, InfoDeviceID, 0x00A1B2C3);
            WriteUInt32(registers, InfoEURID, 0x0581ABCD);
            WriteUInt32(registers, InfoBaseID, 0xFF812300);
            WriteSettings(new GatewaySettings { SerMACAddr = "00:1A:2B:3C:4D:5E" }).CopyTo(registers, SettingsAddress);
            FactoryReset();
        }

        public DeviceType DeviceType => DeviceType.Hid;
        public uint VendorId => 0x0483;
        public uint ProductId => 0x5750;

        /// <summary>Whether the gateway is plugged in.</summary>
        public bool IsAttached { get; set; } = true;

        public DebugTracer Tracer { get; set; }

        public Task InitializeAsync()
        {
            if (!IsAttached)
                throw new IOException("The device is not attached.");
            isOpen = true;
            return Task.CompletedTask;
        }

        public Task<ReadResult> WriteAndReadAsync(byte[] writeBuffer)
        {
            if (!IsAttached || !isOpen)
                return Task.FromException<ReadResult>(new IOException("The device is not connected."));
            Tracer?.Trace(true, writeBuffer);
            byte[] response;
            lock (registers)
                response = Answer(writeBuffer);
            Tracer?.Trace(false, response);
            return Task.FromResult(new ReadResult(response));
        }

        public void Close() => isOpen = false;

        public void Dispose() => Close();

        /// <summary>
        /// A telegram from senderID: it fills the new-device block, teaches a channel in learn
        /// mode, and gives each assigned channel of that sender the values (V1 to V6) and signal.
        /// RPS and 1BS telegrams tell no FUNC and TYPE.
        /// </summary>
        public void PlayTelegram(EnOceanID senderID, Eep eep, int signal, params ushort[] values)
        {
            lock (registers)
            {
                bool tellsProfile = eep.Rorg != 0xF6 && eep.Rorg != 0xD5;
                int device = NewDeviceAddress;
                WriteUInt32(registers, device + NewDeviceSenderID, senderID.RawValue);
                registers[device + NewDeviceRorg] = eep.Rorg;
                registers[device + NewDeviceFunc] = (ushort)(tellsProfile ? eep.Func : NewDevice.NotAvailable);
                registers[device + NewDeviceType] = (ushort)(tellsProfile ? eep.Type : NewDevice.NotAvailable);
                registers[device + NewDeviceManufacturer] = (ushort)Manufacturer.NotAvailable;
                registers[device + NewDeviceSignal] = (ushort)signal;
                registers[device + NewDeviceCounter]++;

                if (learnChannel != NoChannel)
                {
                    var taught = ReadChannelConfig(registers, ChannelConfig(learnChannel));
                    taught.IsAssigned = 1;
                    taught.SenderID = senderID;
                    taught.Eep = eep;
                    Write(ChannelConfig(learnChannel), WriteChannelConfig(taught));
                    learnChannel = NoChannel;
                }

                for (int chNum = Consts.ChannelOffset; chNum < Consts.ChannelOffset + Consts.RxChannelMax; chNum++)
                {
                    var config = ReadChannelConfig(registers, ChannelConfig(chNum));
                    if (config.IsEmpty || config.SenderID != senderID)
                        continue;
                    int block = ChannelValues(chNum);
                    values.Concat(new ushort[6]).Take(6).ToArray().CopyTo(registers, block);
                    registers[block + ValuesStatus] = (ushort)ErrorCode.Ok;
                    registers[block + ValuesSignal] = (ushort)signal;
                    registers[block + ValuesCounter]++;
                    lastTelegram[chNum - Consts.ChannelOffset] = DateTime.Now;
                }
            }
        }

        private byte[] Answer(byte[] request)
        {
            byte function = request.Length > 0 ? request[0] : (byte)0;
            if (request.Length < 5)
                return Error(function, IllegalValue);
            int address = request[1] << 8 | request[2];
            int value = request[3] << 8 | request[4];
            switch (function)
            {
                case 3:
                    if (value < 1 || value > MaxReadCount || address + value > registers.Length)
                        return Error(function, IllegalValue);
                    UpdateElapsed();
                    return new[] { function, (byte)(2 * value) }
                        .Concat(registers.Skip(address).Take(value).SelectMany(v => new[] { (byte)(v >> 8), (byte)v })).ToArray();
                case 6:
                    if (!IsWritable(address, 1))
                        return Error(function, IllegalAddress);
                    Write(address, new[] { (ushort)value });
                    return request.Take(5).ToArray();
                case 16:
                    if (value < 1 || request.Length < 6 + 2 * value || request[5] != 2 * value)
                        return Error(function, IllegalValue);
                    if (!IsWritable(address, value))
                        return Error(function, IllegalAddress);
                    Write(address, Enumerable.Range(0, value).Select(i => (ushort)(request[6 + 2 * i] << 8 | request[7 + 2 * i])).ToArray());
                    return request.Take(5).ToArray();
                default:
                    return Error(function, IllegalFunction);
            }
        }

        private static byte[] Error(byte function, byte code) => new[] { (byte)(function | 0x80), code };

        /// <summary>The command number and parameter, the settings and the channel configurations.</summary>
        private static bool IsWritable(int address, int count)
        {
            bool Within(int start, int size) => address >= start && address + count <= start + size;
            return Within(CommandAddress, 2) || Within(SettingsAddress, SettingsSize)
                || Within(ChannelConfigAddress, Consts.RxChannelMax * ChannelConfigSize);
        }

        /// <summary>Stores the values; a channel's status follows its assignment, and writing the command number runs it.</summary>
        private void Write(int address, ushort[] values)
        {
            values.CopyTo(registers, address);
            for (int chNum = Consts.ChannelOffset; chNum < Consts.ChannelOffset + Consts.RxChannelMax; chNum++)
            {
                int config = ChannelConfig(chNum);
                if (config + ChannelConfigSize > address && config < address + values.Length)
                    ResetStatus(chNum);
            }
            if (address <= CommandAddress && CommandAddress < address + values.Length)
                registers[CommandResultAddress] = Run((CmdNO)registers[CommandAddress], registers[CommandAddress + 1]) ? CommandAccepted : CommandRefused;
        }

        private bool Run(CmdNO command, int parameter)
        {
            bool isChannel = parameter >= Consts.ChannelOffset && parameter < Consts.ChannelOffset + Consts.RxChannelMax;
            switch (command)
            {
                case CmdNO.Default:
                    FactoryReset();
                    return true;
                case CmdNO.Reboot:
                    Restart();
                    return true;
                case CmdNO.LearnMode when isChannel || parameter == NoChannel:
                    learnChannel = parameter;
                    return true;
                case CmdNO.SendTeachIn when isChannel:
                    var config = ReadChannelConfig(registers, ChannelConfig(parameter));
                    return !config.IsEmpty && config.IsSimulation;
                default:
                    return false;
            }
        }

        /// <summary>Settings to their defaults (the MAC address stays), channels cleared, then a restart.</summary>
        private void FactoryReset()
        {
            var settings = new GatewaySettings();
            ReadSettings(registers.Skip(SettingsAddress).Take(SettingsSize).ToArray(), settings);
            WriteSettings(settings.GetDefaults()).CopyTo(registers, SettingsAddress);
            Array.Clear(registers, ChannelConfigAddress, Consts.RxChannelMax * ChannelConfigSize);
            Restart();
        }

        /// <summary>What the gateway heard is forgotten: values, counters and the new-device block.</summary>
        private void Restart()
        {
            Array.Clear(registers, ChannelValuesAddress, Consts.RxChannelMax * ChannelValuesSize);
            Array.Clear(registers, NewDeviceAddress, NewDeviceSize);
            registers[NewDeviceAddress + NewDeviceManufacturer] = (ushort)Manufacturer.None;
            Array.Clear(lastTelegram, 0, lastTelegram.Length);
            learnChannel = NoChannel;
            for (int chNum = Consts.ChannelOffset; chNum < Consts.ChannelOffset + Consts.RxChannelMax; chNum++)
                ResetStatus(chNum);
        }

        /// <summary>An assigned channel waits for its first telegram; an empty one has no state.</summary>
        private void ResetStatus(int chNum)
        {
            registers[ChannelValues(chNum) + ValuesStatus] = (ushort)(registers[ChannelConfig(chNum)] == 0 ? ErrorCode.None : ErrorCode.Normal);
        }

        private void UpdateElapsed()
        {
            for (int i = 0; i < lastTelegram.Length; i++)
                if (lastTelegram[i] is DateTime time)
                    registers[ChannelValues(i + Consts.ChannelOffset) + ValuesElapsed] = (ushort)Math.Min(65535, (DateTime.Now - time).TotalSeconds);
        }
    }
}
