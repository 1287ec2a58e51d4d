// Stand-in for Hid.Net.Windows.WindowsHidDeviceFactory of the Hid.Net package, which the package
// registry here does not serve. No USB HID is enumerated: the only device it lists is the simulated
// gateway, while that is attached.
using System.Collections.Generic;
using Device.Net;

namespace Hid.Net.Windows
{
    public sealed class WindowsHidDeviceFactory : IDeviceFactory
    {
        private static bool registered;

        /// <summary>The gateway that stands in for the USB HID gateway.</summary>
        public static SimulatedGateway Gateway { get; } = new SimulatedGateway();

        /// <summary>Makes the simulated gateway a device that DeviceManager.Current finds.</summary>
        public static void Register(DebugLogger logger, DebugTracer tracer)
        {
            Gateway.Tracer = tracer;
            if (registered)
                return;
            registered = true;
            DeviceManager.Current.RegisterDeviceFactory(new WindowsHidDeviceFactory());
            logger?.Log("Simulated gateway registered as a HID device.");
        }

        public IEnumerable<IDevice> GetConnectedDevices()
        {
            if (Gateway.IsAttached)
                yield return Gateway;
        }
    }
}
