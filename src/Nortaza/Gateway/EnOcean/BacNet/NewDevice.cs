namespace Nortaza.Gateway.EnOcean.BacNet
{
    /// <summary>The last device that the gateway heard; read only.</summary>
    public class NewDevice
    {
        /// <summary>FUNC or TYPE that the telegram did not tell.</summary>
        public const int NotAvailable = 9999;

        public EnOceanID SenderID { get; internal set; }
        public int Rorg { get; internal set; }
        public int Func { get; internal set; }
        public int Type { get; internal set; }
        public Manufacturer Manufacturer { get; internal set; } = Manufacturer.None;
        public int Signal { get; internal set; }
        public int TelegramCounter { get; internal set; }

        /// <summary>The EEP, with 0 for a FUNC or TYPE that is not available.</summary>
        public Eep Eep => new Eep((byte)Rorg, (byte)(Func == NotAvailable ? 0 : Func), (byte)(Type == NotAvailable ? 0 : Type));
    }
}
