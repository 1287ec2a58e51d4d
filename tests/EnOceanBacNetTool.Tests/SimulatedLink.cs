using System;
using System.Configuration;
using System.Threading;
using Device.Net;
using Hid.Net.Windows;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.IO.Communication;
using Xunit;

// The tests share one simulated gateway, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnOceanBacNetTool.Tests
{
    /// <summary>
    /// Joins the parts as the app does: the simulated gateway registered as the HID device, a
    /// HidCommunicator connected to it, and a gateway model on the communicator.
    /// </summary>
    internal static class SimulatedLink
    {
        private sealed class NoSettings : ApplicationSettingsBase
        {
        }

        public static SimulatedGateway Device => WindowsHidDeviceFactory.Gateway;

        public static HidCommunicator NewCommunicator(ApplicationSettingsBase settings = null)
        {
            WindowsHidDeviceFactory.Register(new DebugLogger(), new DebugTracer());
            return new HidCommunicator(settings ?? new NoSettings());
        }

        public static HidCommunicator Connect(ApplicationSettingsBase settings = null)
        {
            Device.IsAttached = true;
            var communicator = NewCommunicator(settings);
            communicator.ConnectAsync().Wait();
            return communicator;
        }

        /// <summary>A gateway on a connected, factory-reset device, with its configuration loaded.</summary>
        public static IEnOceanBacNetGateway ResetGateway()
        {
            var gateway = new GatewayFactory().CreateEnOceanBacNet(Connect());
            gateway.SimpleCommand((byte)CmdNO.Default, null);
            gateway.LoadConfig(CancellationToken.None);
            return gateway;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            return SpinWait.SpinUntil(condition, milliseconds);
        }
    }
}
