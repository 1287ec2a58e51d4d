using System.Threading;
using EnOceanBacNetTool.Documents;
using EnOceanBacNetTool.Properties;
using EnOceanBacNetTool.ViewModels;
using Hid.Net.Windows;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean;
using Xunit;

namespace EnOceanBacNetTool.Tests.App
{
    /// <summary>
    /// NewDeviceVM and GatewayDocument over a gateway joined as the app joins it on connecting:
    /// the simulated device registered as the HID device, a HidCommunicator on the app's
    /// settings, and a gateway model on the communicator.
    /// </summary>
    public class GatewayChainTests
    {
        private static IEnOceanBacNetGateway Connect()
        {
            return new GatewayFactory().CreateEnOceanBacNet(SimulatedLink.Connect(new Settings()));
        }

        [Fact]
        public void NewDeviceVMFindsATeachInButNotTheFirstRefreshOrIdZero()
        {
            var gateway = Connect();
            var viewModel = new NewDeviceVM(new GatewayDocument(gateway));
            int found = 0;
            viewModel.NewDeviceFound += (s, e) => found++;

            // LoadConfig refreshes the view model at once, as the poller does every interval.
            gateway.LoadConfig(CancellationToken.None);
            Assert.Equal(0, found);

            WindowsHidDeviceFactory.Gateway.PlayTelegram(new EnOceanID(0x0199AB01), new Eep(0xF6, 0x02, 0x01), -60);
            gateway.LoadConfig(CancellationToken.None);
            Assert.Equal(1, found);
            Assert.Equal("0199AB01", viewModel.ID);
            Assert.Equal("0xF6", viewModel.Rorg);
            Assert.Equal("NotAvailable", viewModel.Func);
            Assert.Equal("NotAvailable", viewModel.Type);

            WindowsHidDeviceFactory.Gateway.PlayTelegram(EnOceanID.Min, new Eep(0xA5, 0x02, 0x05), -60);
            gateway.LoadConfig(CancellationToken.None);
            Assert.Equal(1, found);
        }

        [Fact]
        public void GatewayDocumentHasChangesAfterLoadingOnly()
        {
            var gateway = Connect();
            gateway.LoadConfig(CancellationToken.None);
            var document = new GatewayDocument(gateway);

            // Writes back the settings just read, so the shared device stays as it was.
            gateway.SaveGatewaySettings(gateway.Data.GatewaySettings);
            Assert.False(document.HasChanges);

            gateway.LoadConfig(CancellationToken.None);
            Assert.True(document.HasChanges);
        }
    }
}
