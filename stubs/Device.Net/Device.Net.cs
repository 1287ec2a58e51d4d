// Stand-in for the Device.Net package, which the package registry here does not serve. It holds only
// the types and members that this project calls: the device manager finds the devices of the
// registered factories and filters them by type, vendor and product id, and the listener polls for
// devices that appear or go.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Device.Net
{
    public enum DeviceType
    {
        Hid, Usb
    }

    public sealed class FilterDeviceDefinition
    {
        public DeviceType? DeviceType { get; set; }
        public uint? VendorId { get; set; }
        public uint? ProductId { get; set; }

        internal bool Matches(IDevice device) =>
            (DeviceType == null || DeviceType == device.DeviceType)
            && (VendorId == null || VendorId == device.VendorId)
            && (ProductId == null || ProductId == device.ProductId);
    }

    public interface IDevice : IDisposable
    {
        DeviceType DeviceType { get; }
        uint VendorId { get; }
        uint ProductId { get; }
        Task InitializeAsync();
        Task<ReadResult> WriteAndReadAsync(byte[] writeBuffer);
        void Close();
    }

    /// <summary>The bytes of one response.</summary>
    public struct ReadResult
    {
        public ReadResult(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public static implicit operator byte[](ReadResult result) => result.Data;
    }

    /// <summary>Lists the devices that are attached now.</summary>
    public interface IDeviceFactory
    {
        IEnumerable<IDevice> GetConnectedDevices();
    }

    public sealed class DeviceManager
    {
        private readonly List<IDeviceFactory> factories = new List<IDeviceFactory>();

        public static DeviceManager Current { get; } = new DeviceManager();

        public void RegisterDeviceFactory(IDeviceFactory factory)
        {
            lock (factories)
                factories.Add(factory);
        }

        /// <summary>The attached devices that match any of the filters, found at once.</summary>
        public Task<List<IDevice>> GetDevicesAsync(IList<FilterDeviceDefinition> filters)
        {
            IDeviceFactory[] registered;
            lock (factories)
                registered = factories.ToArray();
            return Task.FromResult(registered.SelectMany(f => f.GetConnectedDevices())
                .Where(d => filters.Any(f => f.Matches(d))).ToList());
        }
    }

    public sealed class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }

    /// <summary>
    /// Polls the device manager and raises DeviceInitialized for each matching device that appears
    /// (after initializing it) and DeviceDisconnected for each one that goes.
    /// </summary>
    public sealed class DeviceListener : IDisposable
    {
        private readonly List<FilterDeviceDefinition> filters;
        private readonly int pollMilliseconds;
        private readonly List<IDevice> known = new List<IDevice>();
        private Timer timer;

        public DeviceListener(IEnumerable<FilterDeviceDefinition> filters, int? pollMilliseconds)
        {
            this.filters = filters.ToList();
            this.pollMilliseconds = pollMilliseconds ?? 1000;
        }

        public DebugLogger Logger { get; set; }

        public event EventHandler<DeviceEventArgs> DeviceInitialized;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        /// <summary>The first poll runs one interval after Start, on the timer's thread.</summary>
        public void Start()
        {
            if (timer != null)
                return;
            timer = new Timer(_ => Poll(), null, pollMilliseconds, pollMilliseconds);
        }

        private void Poll()
        {
            if (!Monitor.TryEnter(known))
                return;
            try
            {
                var present = DeviceManager.Current.GetDevicesAsync(filters).Result;
                foreach (var gone in known.Except(present).ToList())
                {
                    known.Remove(gone);
                    Logger?.Log($"Device disconnected: {gone}");
                    DeviceDisconnected?.Invoke(this, new DeviceEventArgs(gone));
                }
                foreach (var added in present.Except(known).ToList())
                {
                    added.InitializeAsync().Wait();
                    known.Add(added);
                    Logger?.Log($"Device initialized: {added}");
                    DeviceInitialized?.Invoke(this, new DeviceEventArgs(added));
                }
            }
            catch (Exception ex)
            {
                Logger?.Log($"Device poll failed: {ex.Message}");
            }
            finally
            {
                Monitor.Exit(known);
            }
        }

        public void Dispose()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public class DebugLogger
    {
        public void Log(string message) => Debug.WriteLine(message);
    }

    /// <summary>Writes every exchange with a device to the debug output as hex.</summary>
    public class DebugTracer
    {
        public void Trace(bool isWrite, byte[] data) =>
            Debug.WriteLine($"{(isWrite ? "Tx" : "Rx")}: {BitConverter.ToString(data ?? new byte[0])}");
    }
}
