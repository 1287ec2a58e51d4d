namespace Nortaza.Gateway.EnOcean.BacNet
{
    public enum GatewayType
    {
        Undefined, EO_BAC, EO_BAC_IP, EO_MOD_IP
    }

    /// <summary>Command numbers of the gateway's command register.</summary>
    public enum CmdNO
    {
        /// <summary>Factory reset: settings to their defaults, channels cleared.</summary>
        Default = 1,
        Reboot = 2,
        /// <summary>Teaches the next received device into the channel in the parameter; 65535 ends it.</summary>
        LearnMode = 10,
        /// <summary>Sends a teach-in telegram from the simulated channel in the parameter.</summary>
        SendTeachIn = 11,
    }

    /// <summary>State of a receive channel.</summary>
    public enum ErrorCode
    {
        /// <summary>Not assigned.</summary>
        None,
        /// <summary>Assigned, nothing received yet.</summary>
        Normal,
        /// <summary>The last telegram was received and read.</summary>
        Ok,
        /// <summary>No telegram came within the expected time.</summary>
        Timeout,
        /// <summary>The last telegram did not fit the channel's EEP.</summary>
        InvalidTelegram,
    }

    /// <summary>BACnet change-of-value notification.</summary>
    public enum COV
    {
        Disabled, Unconfirmed, Confirmed
    }

    /// <summary>EnOcean repeater level of the gateway's radio module.</summary>
    public enum Repeater
    {
        Off, Level1, Level2
    }

    public enum LEDIndication
    {
        Off, On, RadioActivity
    }

    /// <summary>BACnet MS/TP baud rate.</summary>
    public enum BaudRate
    {
        Baud9600, Baud19200, Baud38400, Baud76800, Baud115200
    }

    public static class Consts
    {
        /// <summary>Number of the first receive channel.</summary>
        public const int ChannelOffset = 1;

        /// <summary>Number of receive channels, and so the number of the last one.</summary>
        public const int RxChannelMax = 64;
    }
}
