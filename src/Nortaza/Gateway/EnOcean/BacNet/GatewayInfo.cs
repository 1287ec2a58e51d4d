/*
 * Holds the gateway's type, versions and device ID, which RegisterMap.ReadInfo fills from the info
 * registers through the internal setters.
 */
using System;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    /// <summary>What the gateway says of itself; read only.</summary>
    public class GatewayInfo
    {
        public GatewayType GatewayType { get; internal set; }
        /// <summary>
        /// Reads as 0.0.0 until the registers are read.
        /// </summary>
        public Version HWVersion { get; internal set; } = new Version(0, 0, 0);
        public Version SWVersion { get; internal set; } = new Version(0, 0, 0);
        public string DeviceID { get; internal set; } = "";
    }
}
