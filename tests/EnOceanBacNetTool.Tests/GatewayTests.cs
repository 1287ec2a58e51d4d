/*
 * Runs the gateway model against the simulated HID gateway through SimulatedLink. The tests cover
 * connecting, attach and detach events, loading and saving configuration, device commands, polled
 * telegrams, and an offline model that batches events and refuses device work. Most tests start
 * from SimulatedLink.ResetGateway. Some save through one model and then load through a second
 * model on a new connection, so they check what the device stored. Tests that unplug the device
 * set IsAttached back to true. Waits on the poller's thread go through SimulatedLink.WaitFor with
 * a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Gateway.IO;
using Nortaza.IO.Communication;
using Xunit;

namespace EnOceanBacNetTool.Tests
{
    /// <summary>The gateway model on a HidCommunicator over the simulated gateway.</summary>
    public class GatewayTests
    {
        private static readonly EnOceanID Sensor = new EnOceanID(0x0180A3F2);
        /// <summary>
        /// A5-02-05 is the temperature profile that the shipped EEP list titles 0°C to +40°C.
        /// </summary>
        private static readonly Eep Temperature = new Eep(0xA5, 0x02, 0x05);

        [Fact]
        public void ConnectFindsTheDeviceAndCountsTheExchange()
        {
            var communicator = SimulatedLink.Connect();

            Assert.Equal(new[] { "Device 1" }, communicator.DeviceList);
            Assert.Equal(ConnectionState.Connected, communicator.Status.ConnectionState);
            Assert.True(communicator.IsConnected);
            // Connecting takes exactly one request and one response; any extra exchange on the
            // connect path breaks these counts.
            Assert.Equal(1, communicator.Counters.Tx);
            Assert.Equal(1, communicator.Counters.Rx);
        }

        [Fact]
        public void ConnectWithoutDeviceSaysSo()
        {
            SimulatedLink.Device.IsAttached = false;
            try
            {
                var communicator = SimulatedLink.NewCommunicator();
                // ConnectAsync fails through its task, so Wait wraps the error in an
                // AggregateException.
                Assert.Throws<AggregateException>(() => communicator.ConnectAsync().Wait());
                Assert.Equal("No device available. (c)", communicator.Status.ErrorMessage);
            }
            finally
            {
                SimulatedLink.Device.IsAttached = true;
            }
        }

        [Fact]
        public void AttachedDeviceAndUnpluggingAndPluggingRaiseTheDeviceEvents()
        {
            var communicator = SimulatedLink.Connect();
            bool found = false, gone = false, back = false;
            communicator.DeviceInitialized += (s, e) => found = true;
            communicator.DeviceDisconnected += (s, e) => gone = true;

            // The device attached at start is reported when the listener first polls, after the
            // handlers are attached: the app's automatic connect.
            Assert.True(SimulatedLink.WaitFor(() => found, 8000));
            SimulatedLink.Device.IsAttached = false;
            Assert.True(SimulatedLink.WaitFor(() => gone, 8000));
            // The device list empties because the factory lists the device only while it is
            // attached.
            Assert.Empty(communicator.DeviceList);
            // A new handler is used so that back records only the initialization after replugging,
            // not the one reported earlier.
            communicator.DeviceInitialized += (s, e) => back = true;
            SimulatedLink.Device.IsAttached = true;
            Assert.True(SimulatedLink.WaitFor(() => back, 8000));
        }

        [Fact]
        public void LoadConfigReadsWhatTheDeviceHolds()
        {
            var gateway = SimulatedLink.ResetGateway();
            var types = new List<DataRefreshedType>();
            gateway.DataRefreshed += (s, e) => types.Add(e.EventType);

            gateway.LoadConfig(CancellationToken.None);

            Assert.Equal(GatewayType.EO_BAC_IP, gateway.Data.GatewayID.GatewayType);
            Assert.Equal("00A1B2C3", gateway.Data.GatewayID.DeviceID);
            Assert.Equal(new Version(2, 4, 1), gateway.Data.GatewayID.SWVersion);
            Assert.Equal("FF812300", gateway.Data.GatewaySettings.BaseID.ToString());
            // One load raises exactly these three events, in this order: configuration, then
            // channels, then the change notice.
            Assert.Equal(new[] { DataRefreshedType.DeserializeConfiguration, DataRefreshedType.RxChannels, DataRefreshedType.ConfigChanged }, types.ToArray());
        }

        [Fact]
        public void SavedAndClearedChannelRoundTrips()
        {
            var gateway = SimulatedLink.ResetGateway();
            // Channels is indexed from zero, while channel numbers start at one: index 4 holds
            // channel 5, as the ChannelNumber check below confirms.
            var channel = gateway.Data.Channels[4];
            int channelEvents = 0;
            var types = new List<DataRefreshedType>();
            channel.DataRefreshed += (s, e) => channelEvents++;
            gateway.DataRefreshed += (s, e) => types.Add(e.EventType);

            gateway.SaveRxChannel(new RxChannel { IsAssigned = 1, Label = "Office", SenderID = Sensor, Eep = Temperature, Manufacturer = Manufacturer.Thermokon }, 5);
            // A second model on a new connection, so the assertions compare against what the
            // device stored, not the first model's data.
            var reloaded = new GatewayFactory().CreateEnOceanBacNet(SimulatedLink.Connect());
            reloaded.LoadConfig(CancellationToken.None);

            // Saving raises the channel's own event once, and the clear below raises it a second
            // time.
            Assert.Equal(1, channelEvents);
            Assert.Equal(new[] { DataRefreshedType.RxChannels, DataRefreshedType.ConfigChanged }, types.ToArray());
            Assert.True(reloaded.Data.Channels[4].ConfigEquals(channel));
            Assert.Equal(5, reloaded.Data.Channels[4].ChannelNumber);
            Assert.Equal("Office", channel.Label);
            // An assigned channel that has heard no telegram yet reads as Normal from the device.
            Assert.Equal(ErrorCode.Normal, reloaded.Data.Channels[4].Status);

            gateway.ClearRxChannel(5);
            reloaded.LoadConfig(CancellationToken.None);
            Assert.True(reloaded.Data.Channels[4].IsEmpty);
            Assert.Equal(2, channelEvents);
        }

        [Fact]
        public void SavedSettingsRoundTripAndKeepTheModuleIds()
        {
            var gateway = SimulatedLink.ResetGateway();
            var baseID = gateway.Data.GatewaySettings.BaseID;

            gateway.SaveGatewaySettings(new GatewaySettings { Name = "Hall", Timeout = 5000, BaudRate = BaudRate.Baud76800, InstanceNumber = 4194302, SerIPAddr = "10.0.0.7" });
            var reloaded = new GatewayFactory().CreateEnOceanBacNet(SimulatedLink.Connect());
            reloaded.LoadConfig(CancellationToken.None);

            var settings = reloaded.Data.GatewaySettings;
            Assert.Equal(("Hall", 5000, BaudRate.Baud76800, 4194302, "10.0.0.7"), (settings.Name, settings.Timeout, settings.BaudRate, settings.InstanceNumber, settings.SerIPAddr));
            // The new settings set no BaseID, yet the reloaded value still equals the one read
            // before saving.
            Assert.Equal(baseID, settings.BaseID);
            Assert.Equal("Hall", gateway.Data.GatewaySettings.Name);
        }

        [Fact]
        public void FactoryResetRestoresTheDefaults()
        {
            var gateway = SimulatedLink.ResetGateway();
            gateway.SaveGatewaySettings(new GatewaySettings { Name = "Hall" });
            gateway.SaveRxChannel(new RxChannel { IsAssigned = 1, SenderID = Sensor }, 1);

            Assert.True(gateway.SimpleCommand((byte)CmdNO.Default, null));
            gateway.LoadConfig(CancellationToken.None);

            var settings = gateway.Data.GatewaySettings;
            // Comparing the register images checks every setting against its default in one
            // assertion.
            Assert.Equal(RegisterMap.WriteSettings(settings.GetDefaults()), RegisterMap.WriteSettings(settings));
            Assert.True(gateway.Data.Channels[0].IsEmpty);
            // The device refuses a command number it does not know, so SimpleCommand returns false
            // instead of throwing.
            Assert.False(gateway.SimpleCommand(99, null));
        }

        [Fact]
        public void PlayedTelegramReachesItsChannelAndTheNewDeviceBlock()
        {
            var gateway = SimulatedLink.ResetGateway();
            gateway.SaveRxChannel(new RxChannel { IsAssigned = 1, SenderID = Sensor, Eep = Temperature }, 3);
            // The poller adds on its own thread, and a List may count an item before it holds it.
            var received = new ConcurrentQueue<RadioEventArgs>();
            gateway.RxTelegramReceived += (s, e) => received.Enqueue(e);
            var poller = gateway.GetPoller();
            // A short interval keeps each wait below brief.
            poller.PollingInterval = 50;
            poller.StartPolling();
            try
            {
                // Only V1 is given (128); the device fills the other five values with zeros.
                SimulatedLink.Device.PlayTelegram(Sensor, Temperature, -60, 128);
                Assert.True(SimulatedLink.WaitFor(() => received.Count > 0));
            }
            finally
            {
                poller.StopPolling();
            }

            var channel = gateway.Data.Channels[2];
            // Channel 3 sits at index 2. Exactly one event arrived, and it carries the model's own
            // channel object rather than another one.
            Assert.Same(channel, Assert.Single(received).Data);
            Assert.Equal((128, 1, -60, ErrorCode.Ok), (channel.V1, channel.Counter, channel.Signal, channel.Status));
            var device = gateway.Data.NewDevice;
            // FUNC 2 and TYPE 5 reach the new-device block because the device reports them for an
            // A5 telegram; for F6 and D5 it reports NotAvailable.
            Assert.Equal((Sensor, 0xA5, 2, 5, 1), (device.SenderID, device.Rorg, device.Func, device.Type, device.TelegramCounter));
        }

        [Fact]
        public void PollerOutlivesAnIOError()
        {
            var gateway = SimulatedLink.ResetGateway();
            int refreshes = 0;
            gateway.DataRefreshed += (s, e) => refreshes++;
            var poller = gateway.GetPoller();
            poller.PollingInterval = 50;
            // Unplugged before polling starts, so every poll in the first 200 ms fails.
            SimulatedLink.Device.IsAttached = false;
            poller.StartPolling();
            try
            {
                Thread.Sleep(200);
                // No refresh while unplugged; the poller has to keep running through those
                // failures to refresh once the device is back.
                Assert.Equal(0, refreshes);
                SimulatedLink.Device.IsAttached = true;
                Assert.True(SimulatedLink.WaitFor(() => refreshes > 0));
            }
            finally
            {
                poller.StopPolling();
            }
        }

        [Fact]
        public void LearnModeTeachesTheNextSenderIntoTheChannel()
        {
            var gateway = SimulatedLink.ResetGateway();

            var channel = gateway.Data.Channels[6];
            var types = new List<DataRefreshedType>();
            // VolatileChanged is left out so the comparison holds only configuration events.
            gateway.DataRefreshed += (s, e) => { if (e.EventType != DataRefreshedType.VolatileChanged) types.Add(e.EventType); };
            int channelEvents = 0;
            channel.DataRefreshed += (s, e) => channelEvents++;
            var poller = gateway.GetPoller();
            poller.PollingInterval = 50;
            poller.StartPolling();
            try
            {
                // Learn mode on channel 7, which is index 6: the device teaches the next sender it
                // hears into that channel.
                Assert.True(gateway.SimpleCommand((byte)CmdNO.LearnMode, 7));
                SimulatedLink.Device.PlayTelegram(Sensor, Temperature, -70, 200);
                // The counter rises only once a poll has read values for the taught channel.
                Assert.True(SimulatedLink.WaitFor(() => channel.Counter > 0));
            }
            finally
            {
                poller.StopPolling();
            }

            Assert.Equal((1, Sensor, Temperature, 1), (channel.IsAssigned, channel.SenderID, channel.Eep, channelEvents));
            // The taught channel reaches the model as a single configuration change.
            Assert.Equal(new[] { DataRefreshedType.RxChannels, DataRefreshedType.ConfigChanged }, types.ToArray());
            // The device accepts send teach-in only for an assigned channel configured as a
            // simulation, which this taught channel is not.
            Assert.False(gateway.SimpleCommand((byte)CmdNO.SendTeachIn, 7));
        }

        [Fact]
        public void BatchRaisesEachEventOnceAtTheEnd()
        {
            // A model with no device: changes stay in its data, and device operations throw.
            var gateway = new GatewayFactory().CreateEnOceanBacNet((IDevice)null);
            var types = new List<DataRefreshedType>();
            gateway.DataRefreshed += (s, e) => types.Add(e.EventType);

            gateway.BeginUpdate();
            gateway.SaveRxChannel(new RxChannel { IsAssigned = 1 }, 1);
            gateway.ClearRxChannel(2);
            // Events are held back between BeginUpdate and EndUpdate; the two channel changes then
            // come out as one RxChannels and one ConfigChanged.
            Assert.Empty(types);
            gateway.EndUpdate();

            Assert.Equal(new[] { DataRefreshedType.RxChannels, DataRefreshedType.ConfigChanged }, types.ToArray());
        }

        [Fact]
        public void OfflineGatewayChangesItsDataAndRefusesDeviceWork()
        {
            var gateway = new GatewayFactory().CreateEnOceanBacNet((IDevice)null);
            int refreshes = 0;
            gateway.DataRefreshed += (s, e) => refreshes++;

            // Channel numbers run from 1 to RxChannelMax, so the last channel sits at index
            // RxChannelMax - 1; the number one past that is rejected below.
            gateway.SaveRxChannel(new RxChannel { IsAssigned = 1, Label = "Door" }, Consts.RxChannelMax);
            gateway.SaveGatewaySettings(new GatewaySettings { Name = "Offline" });

            Assert.Equal("Door", gateway.Data.Channels[Consts.RxChannelMax - 1].Label);
            Assert.Equal("Offline", gateway.Data.GatewaySettings.Name);
            // Three refreshes in total for the channel save and the settings save.
            Assert.Equal(3, refreshes);
            var error = Assert.Throws<InvalidOperationException>(() => gateway.SimpleCommand((byte)CmdNO.Reboot, null));
            Assert.Contains("not connected", error.Message);
            Assert.Throws<InvalidOperationException>(() => gateway.LoadConfig(CancellationToken.None));
            Assert.Throws<ArgumentOutOfRangeException>(() => gateway.SaveRxChannel(new RxChannel(), Consts.RxChannelMax + 1));
        }

        [Fact]
        public void DeviceRefusalBecomesAnIOException()
        {
            // The device answers the write to register 0 with exception code 2, its
            // illegal-address reply, and the master turns that answer into an IOException.
            var master = new DeviceModbusMaster(SimulatedLink.Connect());

            var error = Assert.Throws<IOException>(() => master.Send16(0, new ushort[] { 1 }));
            Assert.Contains("exception code 2", error.Message);
        }
    }
}
