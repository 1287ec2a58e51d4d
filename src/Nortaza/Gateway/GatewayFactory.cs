/*
 * Builds EnOcean-to-BACnet gateway models: the one-argument overload adds fresh default data, and
 * both wrap any given device in a DeviceModbusMaster for the gateway's register traffic.
 */
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway
{
    public class GatewayFactory
    {
        /// <summary>A gateway with default data; offline when device is null.</summary>
        public IEnOceanBacNetGateway CreateEnOceanBacNet(IDevice device)
        {
            return CreateEnOceanBacNet(new EnOceanBacNetGatewayData(), device);
        }

        public IEnOceanBacNetGateway CreateEnOceanBacNet(EnOceanBacNetGatewayData data, IDevice device)
        {
            // The check is needed because DeviceModbusMaster throws ArgumentNullException for a
            // null device.
            return new EnOceanBacNetGateway(data, device == null ? null : new DeviceModbusMaster(device));
        }
    }
}
