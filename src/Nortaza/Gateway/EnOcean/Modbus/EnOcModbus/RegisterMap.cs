using System;
using System.Collections.Generic;
using System.Linq;
using Nortaza.Gateway.EnOcean.BacNet;

namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    /// <summary>
    /// The gateway's holding registers, read with Modbus function 3 and written with 6 and 16.
    /// A register holds an unsigned 16-bit number; a 32-bit value or ID takes two registers, high
    /// word first; text takes one register per two ASCII characters, the first in the high byte,
    /// padded with zeros; a signal strength is a signed (two's complement) dBm value.
    /// <code>
    /// Address  Size      Block                                                     Access
    /// 0x0000   13        gateway info: type, HW version (major, minor, build),     read
    ///                    SW version (3), device ID (2), EURID (2), BaseID (2)
    /// 0x0010   3         command: number (CmdNO), parameter, result written by     write 0-1,
    ///                    the gateway (0 accepted, 1 refused); writing the number    read 2
    ///                    runs the command
    /// 0x0020   8         new device: sender ID (2), RORG, FUNC, TYPE (9999: not    read
    ///                    available), manufacturer, signal, telegram counter
    /// 0x0100   103       settings, in the order of WriteSettings                   read/write
    /// 0x1000   18 each   configuration of channel n at 0x1000 + (n - 1) * 18:      read/write
    ///                    assigned, sender ID (2), my ID (2), RORG, FUNC, TYPE,
    ///                    manufacturer, simulation, label (16 characters)
    /// 0x2000   10 each   values of channel n at 0x2000 + (n - 1) * 10: V1-V6,     read
    ///                    status (ErrorCode), signal, counter, seconds elapsed
    /// </code>
    /// </summary>
    public static class RegisterMap
    {
        public const ushort InfoAddress = 0x0000;
        public const ushort InfoSize = 13;
        public const int InfoGatewayType = 0, InfoHWVersion = 1, InfoSWVersion = 4, InfoDeviceID = 7, InfoEURID = 9, InfoBaseID = 11;

        public const ushort CommandAddress = 0x0010;
        public const ushort CommandResultAddress = 0x0012;
        public const ushort CommandAccepted = 0, CommandRefused = 1;

        public const ushort NewDeviceAddress = 0x0020;
        public const ushort NewDeviceSize = 8;
        public const int NewDeviceSenderID = 0, NewDeviceRorg = 2, NewDeviceFunc = 3, NewDeviceType = 4,
            NewDeviceManufacturer = 5, NewDeviceSignal = 6, NewDeviceCounter = 7;

        public const ushort SettingsAddress = 0x0100;
        public const ushort SettingsSize = 103;

        public const ushort ChannelConfigAddress = 0x1000;
        public const ushort ChannelConfigSize = 18;
        public const int LabelLength = 16;

        public const ushort ChannelValuesAddress = 0x2000;
        public const ushort ChannelValuesSize = 10;
        public const int ValuesStatus = 6, ValuesSignal = 7, ValuesCounter = 8, ValuesElapsed = 9;

        public static ushort ChannelConfig(int chNum) => (ushort)(ChannelConfigAddress + (chNum - Consts.ChannelOffset) * ChannelConfigSize);

        public static ushort ChannelValues(int chNum) => (ushort)(ChannelValuesAddress + (chNum - Consts.ChannelOffset) * ChannelValuesSize);

        public static void ReadInfo(ushort[] r, GatewayInfo info, GatewaySettings settings)
        {
            info.GatewayType = (GatewayType)r[InfoGatewayType];
            info.HWVersion = new Version(r[InfoHWVersion], r[InfoHWVersion + 1], r[InfoHWVersion + 2]);
            info.SWVersion = new Version(r[InfoSWVersion], r[InfoSWVersion + 1], r[InfoSWVersion + 2]);
            info.DeviceID = ReadUInt32(r, InfoDeviceID).ToString("X8");
            settings.EURID = new EnOceanID(ReadUInt32(r, InfoEURID));
            settings.BaseID = new EnOceanID(ReadUInt32(r, InfoBaseID));
        }

        public static void ReadNewDevice(ushort[] r, NewDevice device)
        {
            device.SenderID = new EnOceanID(ReadUInt32(r, NewDeviceSenderID));
            device.Rorg = r[NewDeviceRorg];
            device.Func = r[NewDeviceFunc];
            device.Type = r[NewDeviceType];
            device.Manufacturer = (Manufacturer)r[NewDeviceManufacturer];
            device.Signal = (short)r[NewDeviceSignal];
            device.TelegramCounter = r[NewDeviceCounter];
        }

        /// <summary>Reads the values of the channel whose block starts at r[offset].</summary>
        public static void ReadValues(ushort[] r, int offset, RxChannel channel)
        {
            channel.V1 = r[offset];
            channel.V2 = r[offset + 1];
            channel.V3 = r[offset + 2];
            channel.V4 = r[offset + 3];
            channel.V5 = r[offset + 4];
            channel.V6 = r[offset + 5];
            channel.Status = (ErrorCode)r[offset + ValuesStatus];
            channel.Signal = (short)r[offset + ValuesSignal];
            channel.Counter = r[offset + ValuesCounter];
            channel.Elapsed = r[offset + ValuesElapsed];
        }

        public static ushort[] WriteSettings(GatewaySettings s)
        {
            var w = new List<ushort> { (ushort)(s.UseDHCP ? 1 : 0) };
            WriteText(w, s.SerIPAddr, 16);
            WriteText(w, s.SerSubnetMask, 16);
            WriteText(w, s.SerDefaultGwy, 16);
            WriteText(w, s.SerDNSServer, 16);
            WriteText(w, s.SerMACAddr, 18);
            w.Add((ushort)s.COVMode);
            WriteUInt32(w, (uint)s.InstanceNumber);
            w.Add((ushort)s.Timeout);
            w.Add((ushort)s.NumOfRetries);
            WriteText(w, s.Name, 32);
            WriteText(w, s.Location, 32);
            WriteText(w, s.Description, 32);
            w.Add((ushort)s.Repeater);
            w.Add((ushort)s.LEDIndication);
            w.Add((ushort)s.BaudRate);
            w.Add((ushort)s.MstpAddress);
            WriteUInt32(w, (uint)s.OffsetId);
            w.Add((ushort)s.MaxMaster);
            w.Add((ushort)s.MaxInfoFrames);
            return w.ToArray();
        }

        /// <summary>Reads what WriteSettings writes, in the same order.</summary>
        public static void ReadSettings(ushort[] r, GatewaySettings s)
        {
            int i = 0;
            s.UseDHCP = r[i++] != 0;
            s.SerIPAddr = ReadText(r, ref i, 16);
            s.SerSubnetMask = ReadText(r, ref i, 16);
            s.SerDefaultGwy = ReadText(r, ref i, 16);
            s.SerDNSServer = ReadText(r, ref i, 16);
            s.SerMACAddr = ReadText(r, ref i, 18);
            s.COVMode = (COV)r[i++];
            s.InstanceNumber = (int)ReadUInt32(r, ref i);
            s.Timeout = r[i++];
            s.NumOfRetries = r[i++];
            s.Name = ReadText(r, ref i, 32);
            s.Location = ReadText(r, ref i, 32);
            s.Description = ReadText(r, ref i, 32);
            s.Repeater = (Repeater)r[i++];
            s.LEDIndication = (LEDIndication)r[i++];
            s.BaudRate = (BaudRate)r[i++];
            s.MstpAddress = r[i++];
            s.OffsetId = (int)ReadUInt32(r, ref i);
            s.MaxMaster = r[i++];
            s.MaxInfoFrames = r[i++];
        }

        public static ushort[] WriteChannelConfig(RxChannel c)
        {
            var w = new List<ushort> { (ushort)c.IsAssigned };
            WriteUInt32(w, c.SenderID.RawValue);
            WriteUInt32(w, c.MyID.RawValue);
            w.AddRange(new ushort[] { c.Eep.Rorg, c.Eep.Func, c.Eep.Type, (ushort)c.Manufacturer, (ushort)(c.IsSimulation ? 1 : 0) });
            WriteText(w, c.Label, LabelLength);
            return w.ToArray();
        }

        /// <summary>Reads the configuration of the channel whose block starts at r[offset].</summary>
        public static RxChannel ReadChannelConfig(ushort[] r, int offset)
        {
            int i = offset;
            return new RxChannel
            {
                IsAssigned = r[i++],
                SenderID = new EnOceanID(ReadUInt32(r, ref i)),
                MyID = new EnOceanID(ReadUInt32(r, ref i)),
                Eep = new Eep((byte)r[i++], (byte)r[i++], (byte)r[i++]),
                Manufacturer = (Manufacturer)r[i++],
                IsSimulation = r[i++] != 0,
                Label = ReadText(r, ref i, LabelLength),
            };
        }

        public static uint ReadUInt32(ushort[] r, int i) => (uint)(r[i] << 16 | r[i + 1]);

        public static void WriteUInt32(ushort[] r, int i, uint value)
        {
            r[i] = (ushort)(value >> 16);
            r[i + 1] = (ushort)value;
        }

        private static uint ReadUInt32(ushort[] r, ref int i)
        {
            i += 2;
            return ReadUInt32(r, i - 2);
        }

        private static void WriteUInt32(List<ushort> w, uint value)
        {
            w.Add((ushort)(value >> 16));
            w.Add((ushort)value);
        }

        /// <summary>Characters beyond the length are cut, and those that are not ASCII become '?'.</summary>
        private static void WriteText(List<ushort> w, string text, int length)
        {
            var bytes = (text ?? "").Take(length).Select(ch => ch < 0x80 ? (byte)ch : (byte)'?')
                .Concat(Enumerable.Repeat((byte)0, length)).Take(length).ToArray();
            for (int i = 0; i < length; i += 2)
                w.Add((ushort)(bytes[i] << 8 | bytes[i + 1]));
        }

        private static string ReadText(ushort[] r, ref int i, int length)
        {
            var chars = r.Skip(i).Take(length / 2).SelectMany(v => new[] { (char)(v >> 8), (char)(v & 0xFF) });
            i += length / 2;
            return new string(chars.TakeWhile(ch => ch != 0).ToArray());
        }
    }
}
