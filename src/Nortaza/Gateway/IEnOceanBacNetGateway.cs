using System;
using System.Threading;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;

namespace Nortaza.Gateway
{
    /// <summary>
    /// An EnOcean-to-BACnet gateway: its settings, its new-device block and its receive channels.
    /// Without a device the gateway is offline: saves change only the data, and everything that
    /// needs the device throws InvalidOperationException.
    /// </summary>
    public interface IEnOceanBacNetGateway : IGateway, IPollable
    {
        EnOceanBacNetGatewayData Data { get; }

        /// <summary>
        /// Raised by the poller for each channel whose telegram counter moved; Data is the
        /// RxChannel.
        /// </summary>
        event EventHandler<RadioEventArgs> RxTelegramReceived;

        /// <summary>Reads the whole configuration and the volatile values from the device.</summary>
        void LoadConfig(CancellationToken cancellationToken);

        /// <summary>Writes the editable settings; EURID and BaseID stay as they are.</summary>
        void SaveGatewaySettings(GatewaySettings settings);

        /// <summary>Writes the configuration of the channel to channel number chNum.</summary>
        void SaveRxChannel(RxChannel channel, int chNum);

        void ClearRxChannel(byte chNum);

        /// <summary>
        /// Runs a command of the gateway (see CmdNO) with an optional parameter.
        /// </summary>
        /// <returns>True when the gateway accepted the command.</returns>
        bool SimpleCommand(byte cmd, int? param);
    }
}
