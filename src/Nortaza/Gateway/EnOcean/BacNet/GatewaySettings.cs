namespace Nortaza.Gateway.EnOcean.BacNet
{
    /// <summary>
    /// The gateway's settings. EURID and BaseID belong to its radio module and are read only.
    /// </summary>
    public class GatewaySettings
    {
        public bool UseDHCP { get; set; }
        public string SerIPAddr { get; set; }
        public string SerSubnetMask { get; set; }
        public string SerDefaultGwy { get; set; }
        public string SerDNSServer { get; set; }
        public string SerMACAddr { get; set; }

        public COV COVMode { get; set; }
        public int InstanceNumber { get; set; }
        /// <summary>APDU timeout in milliseconds.</summary>
        public int Timeout { get; set; }
        public int NumOfRetries { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }

        public Repeater Repeater { get; set; }
        public LEDIndication LEDIndication { get; set; }
        public EnOceanID EURID { get; internal set; }
        public EnOceanID BaseID { get; internal set; }

        public BaudRate BaudRate { get; set; }
        public int MstpAddress { get; set; }
        /// <summary>Added to the MS/TP address to give the BACnet device instance.</summary>
        public int OffsetId { get; set; }
        public int MaxMaster { get; set; }
        public int MaxInfoFrames { get; set; }

        /// <summary>
        /// The factory settings of this gateway: what belongs to the device (MAC address, EURID
        /// and BaseID) is kept.
        /// </summary>
        public GatewaySettings GetDefaults()
        {
            return new GatewaySettings
            {
                UseDHCP = true,
                SerIPAddr = "0.0.0.0",
                SerSubnetMask = "255.255.255.0",
                SerDefaultGwy = "0.0.0.0",
                SerDNSServer = "0.0.0.0",
                SerMACAddr = SerMACAddr,
                COVMode = COV.Unconfirmed,
                InstanceNumber = 1,
                Timeout = 3000,
                NumOfRetries = 3,
                Name = "EnOcean Gateway",
                Location = "",
                Description = "",
                Repeater = Repeater.Off,
                LEDIndication = LEDIndication.RadioActivity,
                EURID = EURID,
                BaseID = BaseID,
                BaudRate = BaudRate.Baud38400,
                MstpAddress = 1,
                OffsetId = 0,
                MaxMaster = 127,
                MaxInfoFrames = 1,
            };
        }
    }
}
