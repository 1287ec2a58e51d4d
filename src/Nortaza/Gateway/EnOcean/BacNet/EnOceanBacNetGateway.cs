/*
 * Keeps the data of an EnOcean-to-BACnet gateway in step with the device over a Modbus master.
 * LoadConfig reads every register block once. The save methods write one block and decode the
 * written registers back into Data. The Poller runs Poll to read the channel values and the
 * new-device block. Each change is reported through OnDataRefreshed, which raises DataRefreshed at
 * once, or holds it between BeginUpdate and the outermost EndUpdate and then raises each held type
 * once. With a null master, reads throw, and saves only update Data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    /// <summary>
    /// The model of an EnOcean-to-BACnet gateway, reading and writing its registers (see
    /// RegisterMap) through a Modbus master. With no master the gateway is offline.
    /// </summary>
    public class EnOceanBacNetGateway : IEnOceanBacNetGateway
    {
        /// <summary>
        /// Null means offline: reads go through Master and throw, while saves use master?. and skip
        /// the write.
        /// </summary>
        private readonly IModbusMaster master;
        /// <summary>
        /// Created once, with Poll as its work, so GetPoller always returns this same instance.
        /// </summary>
        private readonly Poller poller;
        /// <summary>
        /// The event types raised while updates are held, each kept once, in the order first
        /// raised; also the lock object for updateLevel.
        /// </summary>
        private readonly List<DataRefreshedType> heldEvents = new List<DataRefreshedType>();
        /// <summary>
        /// Depth of nested BeginUpdate calls; events are held while it is above zero.
        /// </summary>
        private int updateLevel;

        public EnOceanBacNetGateway(EnOceanBacNetGatewayData data, IModbusMaster master)
        {
            Data = data;
            this.master = master;
            poller = new Poller(Poll);
        }

        public EnOceanBacNetGatewayData Data { get; }

        public event EventHandler<DataRefreshedEventArgs> DataRefreshed;
        public event EventHandler<RadioEventArgs> RxTelegramReceived;

        private IModbusMaster Master => master
            ?? throw new InvalidOperationException("The gateway is not connected. Connect to a gateway first.");

        public Poller GetPoller() => poller;

        /// <summary>
        /// Each call must be matched by one EndUpdate, or held events are never raised.
        /// </summary>
        public void BeginUpdate()
        {
            lock (heldEvents)
                updateLevel++;
        }

        public void EndUpdate()
        {
            DataRefreshedType[] held;
            lock (heldEvents)
            {
                // Only the outermost EndUpdate raises: after two BeginUpdate calls, the first
                // EndUpdate leaves 1 and returns.
                if (--updateLevel > 0)
                    return;
                // Copied and cleared under the lock, then raised outside it, so handlers do not
                // run while the lock is held.
                held = heldEvents.ToArray();
                heldEvents.Clear();
            }
            foreach (var type in held)
                DataRefreshed?.Invoke(this, new DataRefreshedEventArgs(type));
        }

        private void OnDataRefreshed(DataRefreshedType type)
        {
            lock (heldEvents)
            {
                if (updateLevel > 0)
                {
                    // Duplicate types are dropped: three ConfigChanged raised during one update
                    // give one event.
                    if (!heldEvents.Contains(type))
                        heldEvents.Add(type);
                    return;
                }
            }
            DataRefreshed?.Invoke(this, new DataRefreshedEventArgs(type));
        }

        public void LoadConfig(CancellationToken cancellationToken)
        {
            // Taken once, so an offline gateway throws before any register is read.
            var m = Master;
            RegisterMap.ReadInfo(m.Send03(RegisterMap.InfoAddress, RegisterMap.InfoSize), Data.GatewayID, Data.GatewaySettings);
            RegisterMap.ReadSettings(m.Send03(RegisterMap.SettingsAddress, RegisterMap.SettingsSize), Data.GatewaySettings);
            RegisterMap.ReadNewDevice(m.Send03(RegisterMap.NewDeviceAddress, RegisterMap.NewDeviceSize), Data.NewDevice);
            // Cancellation is checked only between blocks; Data may already hold the info,
            // settings and new-device blocks when it throws.
            cancellationToken.ThrowIfCancellationRequested();
            ReadChannelConfigs(m);
            cancellationToken.ThrowIfCancellationRequested();
            // One read for all channels; the values of channel index i start at i *
            // ChannelValuesSize in the result.
            var values = m.Send03(RegisterMap.ChannelValuesAddress, Consts.RxChannelMax * RegisterMap.ChannelValuesSize);
            for (int i = 0; i < Consts.RxChannelMax; i++)
                RegisterMap.ReadValues(values, i * RegisterMap.ChannelValuesSize, Data.Channels[i]);
            OnDataRefreshed(DataRefreshedType.DeserializeConfiguration);
            OnDataRefreshed(DataRefreshedType.RxChannels);
            OnDataRefreshed(DataRefreshedType.ConfigChanged);
        }

        public void SaveGatewaySettings(GatewaySettings settings)
        {
            var registers = RegisterMap.WriteSettings(settings);
            // The registers are decoded back into Data whether or not they were written, so
            // offline edits still reach the model.
            master?.Send16(RegisterMap.SettingsAddress, registers);
            RegisterMap.ReadSettings(registers, Data.GatewaySettings);
            OnDataRefreshed(DataRefreshedType.ConfigChanged);
        }

        public void SaveRxChannel(RxChannel channel, int chNum)
        {
            // Accepts channel numbers 1 to 64; 0 or 65 throws before anything is written.
            if (chNum < Consts.ChannelOffset || chNum >= Consts.ChannelOffset + Consts.RxChannelMax)
                throw new ArgumentOutOfRangeException(nameof(chNum), chNum, $"The channel number must be from {Consts.ChannelOffset} to {Consts.RxChannelMax}.");
            var registers = RegisterMap.WriteChannelConfig(channel);
            master?.Send16(RegisterMap.ChannelConfig(chNum), registers);
            // Channel number n is stored at index n - 1, so channel 1 is Channels[0];
            // GetConfigFrom also raises the channel's own event.
            Data.Channels[chNum - Consts.ChannelOffset].GetConfigFrom(RegisterMap.ReadChannelConfig(registers, 0));
            OnDataRefreshed(DataRefreshedType.RxChannels);
            OnDataRefreshed(DataRefreshedType.ConfigChanged);
        }

        public void ClearRxChannel(byte chNum)
        {
            // An empty RxChannel has IsAssigned 0, so the slot is written as unassigned; channel
            // number 0 throws in SaveRxChannel.
            SaveRxChannel(new RxChannel(), chNum);
        }

        public bool SimpleCommand(byte cmd, int? param)
        {
            var m = Master;
            // Writes the command and its parameter as two registers; a null parameter is sent as
            // 0.
            m.Send16(RegisterMap.CommandAddress, new[] { cmd, (ushort)(param ?? 0) });
            // The result register is read right after the write; only CommandAccepted counts as
            // success.
            return m.Send03(RegisterMap.CommandResultAddress, 1)[0] == RegisterMap.CommandAccepted;
        }

        /// <summary>
        /// Reads the values of all channels and then the new-device block, so that a telegram seen
        /// in a channel is in the block too. When the block's counter moved, a device was heard and
        /// may have been taught in, so the channel configurations are read back before the values
        /// are taken. Then it raises VolatileChanged and RxTelegramReceived for each channel whose
        /// counter moved. Offline it does nothing.
        /// </summary>
        private void Poll()
        {
            // Offline, polling returns quietly instead of throwing through Master.
            if (master == null)
                return;
            var values = master.Send03(RegisterMap.ChannelValuesAddress, Consts.RxChannelMax * RegisterMap.ChannelValuesSize);
            var newDevice = master.Send03(RegisterMap.NewDeviceAddress, RegisterMap.NewDeviceSize);
            // Saved before the decode so that a moved counter can be detected.
            int deviceCounter = Data.NewDevice.TelegramCounter;
            RegisterMap.ReadNewDevice(newDevice, Data.NewDevice);
            // The && means configurations are read only when the counter moved, and the events are
            // raised only when some configuration differed.
            if (Data.NewDevice.TelegramCounter != deviceCounter && ReadChannelConfigs(master))
            {
                OnDataRefreshed(DataRefreshedType.RxChannels);
                OnDataRefreshed(DataRefreshedType.ConfigChanged);
            }
            var received = new List<RxChannel>();
            for (int i = 0; i < Consts.RxChannelMax; i++)
            {
                var channel = Data.Channels[i];
                int counter = channel.Counter;
                RegisterMap.ReadValues(values, i * RegisterMap.ChannelValuesSize, channel);
                // A changed counter marks a new telegram on that channel since the last poll.
                if (channel.Counter != counter)
                    received.Add(channel);
            }
            // Raised on every poll, even when no value changed.
            OnDataRefreshed(DataRefreshedType.VolatileChanged);
            // One timestamp for all telegrams of this poll, taken after VolatileChanged so
            // listeners see the new values first.
            var now = DateTime.Now;
            foreach (var channel in received)
                RxTelegramReceived?.Invoke(this, new RadioEventArgs(channel, now));
        }

        /// <summary>
        /// Reads every channel's configuration and updates in place (each raising its own event)
        /// the channels whose configuration differs. True when any did.
        /// </summary>
        private bool ReadChannelConfigs(IModbusMaster m)
        {
            var config = m.Send03(RegisterMap.ChannelConfigAddress, Consts.RxChannelMax * RegisterMap.ChannelConfigSize);
            bool changed = false;
            for (int i = 0; i < Consts.RxChannelMax; i++)
            {
                var read = RegisterMap.ReadChannelConfig(config, i * RegisterMap.ChannelConfigSize);
                // Only channels that differ are updated, so unchanged channels raise no event.
                if (!read.ConfigEquals(Data.Channels[i]))
                {
                    Data.Channels[i].GetConfigFrom(read);
                    changed = true;
                }
            }
            return changed;
        }
    }
}
