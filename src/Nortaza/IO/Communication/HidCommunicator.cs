/*
 * Talks to USB HID devices that match one vendor and product ID through the Device.Net library, as
 * a Communicator subclass. The constructor fills a dictionary from the devices found, keyed
 * "Device 1", "Device 2" and so on. A nested DeviceWatcher then polls for arrivals and removals,
 * and each event rebuilds that dictionary before it is raised again to subscribers. InitConnection
 * opens the device named by SelectedDevice and sends a one-byte request. WriteRead and
 * WriteReadAsync then exchange frames of at most 64 bytes, and the synchronous WriteRead is
 * serialized by a static semaphore and bounded by a timeout.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Device.Net;

using System.Windows;
using static Nortaza.IO.Communication.Communicator;


namespace Nortaza.IO.Communication
{
    public class HidCommunicator : Communicator, Gateway.IO.IDevice
    {
        #region Fields
        /// <summary>
        /// Milliseconds WriteRead waits for one exchange before throwing TimeoutException.
        /// </summary>
        private const int timeout = 5000;

        readonly DeviceWatcher deviceWatcher;
        /// <summary>
        /// Replaced rather than cleared by updatelist; its keys are the names put into DeviceList,
        /// and InitConnection looks up SelectedDevice among them.
        /// </summary>
        Dictionary<string, IDevice> availabledevices;   //lists all available devices
        private IDevice connectedDevice;
        /// <summary>
        /// Uses the same vendor and product filter as the nested DeviceWatcher, so the list and the
        /// watcher see the same devices.
        /// </summary>
        readonly List<FilterDeviceDefinition> _DeviceDefinitions = new List<FilterDeviceDefinition>
            {
                new FilterDeviceDefinition{DeviceType = DeviceType.Hid,VendorId = 0x0483,ProductId = 0x5750},
            }; // Only look for this type of device//

        public override event EventHandler DeviceInitialized;
        public override event EventHandler DeviceDisconnected;
        #endregion Fields

        #region Constructors
        public HidCommunicator(ApplicationSettingsBase settingsProvider) : base(settingsProvider)
        {
            availabledevices = new Dictionary<string, IDevice>();
            deviceWatcher = new DeviceWatcher();
            // Blocks for up to two seconds on the first enumeration. If it takes longer, the
            // constructor goes on and the list fills in when the task ends; a failure within that
            // time surfaces here as AggregateException.
            updatelist().Wait(2000);

            // The handlers are attached before StartListening, and each awaits a fresh list before
            // raising its event, so subscribers read the updated DeviceList.
            deviceWatcher.DeviceInitialized += async (s, e) => { await updatelist(); DeviceInitialized?.Invoke(this, EventArgs.Empty); };
            deviceWatcher.DeviceDisconnected += async (s, e) => { await updatelist(); DeviceDisconnected?.Invoke(this, EventArgs.Empty); };
            deviceWatcher.StartListening();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Rebuilds the device map from a fresh enumeration, numbering from 1 in enumeration order.
        /// Example: with two matching devices the keys are "Device 1" and "Device 2", and if no
        /// connection is open SelectedDevice becomes "Device 1"; with no devices it becomes null.
        /// </summary>
        private async Task updatelist()
        {
            List<IDevice> connectedDevices = await DeviceManager.Current.GetDevicesAsync(_DeviceDefinitions);
            int deviceindex = 1;
            // Keys follow enumeration order, so after a device arrives or leaves, the same device
            // may carry a different key.
            availabledevices = new Dictionary<string, IDevice>();
            foreach (IDevice connecteddevice in connectedDevices)
            {
                availabledevices.Add($"Device {deviceindex++}", connecteddevice);
            }
            DeviceList = new List<string>(availabledevices.Keys.ToList());

            // During a connection the current selection is kept; otherwise the first device is
            // selected by default.
            if (!IsConnected)
            {
                SelectedDevice = DeviceList.FirstOrDefault();
            }
        }

        #region Communication
        protected override void FinalizeConnection()
        {
            // The null-conditional call makes this do nothing when no device was ever assigned.
            connectedDevice?.Close();
        }

        protected override async Task InitConnection()
        {
            try
            {
                // Because of this order of checks, an empty list reports "No device available."
                // rather than a missing selection.
                if (availabledevices.Count == 0)
                {
                    throw new InvalidOperationException("No device available.");
                }

                if (SelectedDevice == null)
                {
                    throw new InvalidOperationException("No device selected.");
                }

                connectedDevice = availabledevices[SelectedDevice];
                await connectedDevice.InitializeAsync();

                // Once the device is initialized, one exchange checks that it answers; it goes
                // through WriteReadAsync and so is reported to PerformCountedOperation.
                await WriteReadAsync(new byte[1] { 0x03 });
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Communication
        #endregion Methods

        private static readonly object operationLock = new object();

        /// <summary>
        /// Data longer than 64 bytes is rejected before the semaphore is taken. Example: a 65-byte
        /// array throws ArgumentException and never reaches the device.
        /// </summary>
        public byte[] WriteRead(byte[] data)
        {
            if (data.Length > 64)
            {
                throw new ArgumentException("The data must have a maximum of 64 bytes.");
            }

            // The semaphore is static, so exchanges from every HidCommunicator instance run one at
            // a time; finally releases it even after a timeout.
            semaphore.Wait();
            byte[] answ = new byte[0];
            try
            {
                PerformCountedOperation(() =>
                {
                    // On the thread pool the awaited library call resumes without the caller's
                    // synchronization context, which the blocking Wait below holds.
                    Task<ReadResult> task = Task.Run(async () => await connectedDevice.WriteAndReadAsync(data));
                    if (!task.Wait(timeout))
                    {
                        // This is thrown inside the action given to PerformCountedOperation; the
                        // device call itself is not cancelled and keeps running.
                        throw new TimeoutException("Timeout.");
                    }
                    answ = task.Result;
                });
                return answ;
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Same 64-byte limit as WriteRead, but without its semaphore or timeout; the outcome goes
        /// to PerformCountedOperation, with null on success and an action that rethrows the caught
        /// exception on failure.
        /// </summary>
        public async Task<byte[]> WriteReadAsync(byte[] data)
        {
            if (data.Length > 64)
            {
                throw new ArgumentException("The data must have a maximum of 64 bytes.");
            }
            byte[] answ = new byte[0];
            try
            {
                answ = await connectedDevice.WriteAndReadAsync(data);
                PerformCountedOperation(null);
            }
            catch (Exception ex)
            {
                // If PerformCountedOperation does not let the exception out, the empty array set
                // above is returned.
                PerformCountedOperation(() => throw ex);
            }
            return answ;
        }

        private async void HandleDeviceDisconnected(object s, EventArgs e)
        {
            await updatelist();
            DeviceDisconnected?.Invoke(this, EventArgs.Empty);
        }

        private async void HandleDeviceInitialized(object s, EventArgs e)
        {
            await updatelist();
            DeviceInitialized?.Invoke(this, EventArgs.Empty);
        }

        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        #region EventHandlers

        /// <summary>
        /// Changes to settings are ignored by this communicator.
        /// </summary>
        protected override void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        #endregion EventHandlers

        /// <summary>
        /// Wraps a Device.Net DeviceListener that polls every three seconds with the same vendor
        /// and product filter, forwards its arrival and removal events, and keeps the most recently
        /// arrived device in Device.
        /// </summary>
        private sealed class DeviceWatcher : IDisposable
        {
            private const int PollMilliseconds = 3000;
            private readonly List<FilterDeviceDefinition> _DeviceDefinitions = new List<FilterDeviceDefinition>
            {
                new FilterDeviceDefinition{DeviceType = DeviceType.Hid,VendorId = 0x0483,ProductId = 0x5750},
            };

            public IDevice Device { get; private set; }

            public DeviceListener DeviceListener { get; }
            public event EventHandler DeviceInitialized;
            public event EventHandler DeviceDisconnected;
            public DeviceWatcher()
            {
                DeviceListener = new DeviceListener(_DeviceDefinitions, PollMilliseconds) { Logger = new DebugLogger() };
            }

            private void DevicePoller_DeviceInitialized(object sender, DeviceEventArgs e)
            {
                Device = e.Device;

                DeviceInitialized?.Invoke(this, new EventArgs());
            }

            private void DevicePoller_DeviceDisconnected(object sender, DeviceEventArgs e)
            {
                Device = null;
                DeviceDisconnected?.Invoke(this, new EventArgs());
            }

            public void StartListening()
            {
                // Closes any device kept from an earlier session, then subscribes and starts
                // polling.
                Device?.Close();
                DeviceListener.DeviceDisconnected += DevicePoller_DeviceDisconnected;
                DeviceListener.DeviceInitialized += DevicePoller_DeviceInitialized;
                DeviceListener.Start();
            }

            /// <summary>
            /// Takes the first matching device and initializes it; when none is found it throws,
            /// and Device stays null.
            /// </summary>
            public async Task InitializeDeviceAsync()
            {
                var connectedDevices = await DeviceManager.Current.GetDevicesAsync(_DeviceDefinitions);
                Device = connectedDevices.FirstOrDefault();

                if (Device == null)
                {
                    throw new Exception("There were no devices found");
                }

                await Device.InitializeAsync();
            }

            /// <summary>
            /// Handlers are detached before the listener is disposed, so no event reaches this
            /// watcher during or after disposal.
            /// </summary>
            public void Dispose()
            {
                DeviceListener.DeviceDisconnected -= DevicePoller_DeviceDisconnected;
                DeviceListener.DeviceInitialized -= DevicePoller_DeviceInitialized;
                DeviceListener.Dispose();
                Device?.Dispose();
            }
        }
    }
}
