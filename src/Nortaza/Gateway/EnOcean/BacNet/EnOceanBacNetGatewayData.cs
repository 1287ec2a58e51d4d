using System.Collections.Generic;
using System.Linq;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    /// <summary>
    /// Everything the model knows of a gateway. The objects stay for the life of the data and
    /// are updated in place, so a view may keep them. Channels are indexed from zero: channel
    /// number n is Channels[n - Consts.ChannelOffset].
    /// </summary>
    public class EnOceanBacNetGatewayData
    {
        public EnOceanBacNetGatewayData()
        {
            Channels = Enumerable.Range(Consts.ChannelOffset, Consts.RxChannelMax)
                .Select(n => new RxChannel { ChannelNumber = n }).ToArray();
        }

        public GatewayInfo GatewayID { get; } = new GatewayInfo();
        public GatewaySettings GatewaySettings { get; } = new GatewaySettings().GetDefaults();
        public NewDevice NewDevice { get; } = new NewDevice();
        public IReadOnlyList<RxChannel> Channels { get; }
    }
}
