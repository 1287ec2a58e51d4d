using System.Configuration;
using System.IO.Ports;

namespace EnOceanBacNetTool.Tests.ModbusRtu
{
    /// <summary>The serial settings that ModbusRTUCommunicator maps to its port; nothing is saved.</summary>
    public sealed class TestSerialSettings : ApplicationSettingsBase
    {
        [UserScopedSetting, DefaultSettingValue("")]
        public string PortName { get => (string)this[nameof(PortName)]; set => this[nameof(PortName)] = value; }

        [UserScopedSetting, DefaultSettingValue("9600")]
        public int BaudRate { get => (int)this[nameof(BaudRate)]; set => this[nameof(BaudRate)] = value; }

        [UserScopedSetting, DefaultSettingValue("8")]
        public int DataBits { get => (int)this[nameof(DataBits)]; set => this[nameof(DataBits)] = value; }

        [UserScopedSetting, DefaultSettingValue("None")]
        public Parity Parity { get => (Parity)this[nameof(Parity)]; set => this[nameof(Parity)] = value; }

        [UserScopedSetting, DefaultSettingValue("One")]
        public StopBits StopBits { get => (StopBits)this[nameof(StopBits)]; set => this[nameof(StopBits)] = value; }

        [UserScopedSetting, DefaultSettingValue("1")]
        public byte SlaveAddress { get => (byte)this[nameof(SlaveAddress)]; set => this[nameof(SlaveAddress)] = value; }
    }
}
