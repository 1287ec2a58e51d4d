/*
 * View model for one receive channel of the gateway. It copies the channel's configuration and
 * live values into bindable properties and raises a change notification for each. Live values are
 * refreshed whenever DisplayVolatile runs and whenever the gateway reports a telegram for this
 * channel number, which also raises NewDeviceFound. That event makes the row flash:
 * BlinkElementColor becomes yellow and a 222 ms timer turns it back to transparent. The six raw
 * values are also decoded by EEP into typed Value objects and a title.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.ViewModels;
using Nortaza.Documents;

using ValuesFactory = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ValuesFactory;
using Value = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.Value;
using System.Linq;

namespace EnOceanBacNetTool.ViewModels
{
    public class RxChannelVM : ChannelVM<IEnOceanBacNetGateway, RxChannel>
    {
        private const int elapsedIncrement = 1;

        private DispatcherTimer timerBlink = null;
        private readonly int ChannelOffset = Consts.ChannelOffset;
        private readonly DispatcherTimer elapsedUpdateTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Receive-side decoder that DisplayVolatileImpl uses to turn the raw values into Values
        /// for the channel's EEP.
        /// </summary>
        private readonly ValuesFactory valuesFactory = ValuesFactory.CreateInstanceRx();
        /// <summary>
        /// The flash colour, frozen in InitBlinker before first use.
        /// </summary>
        private readonly SolidColorBrush clBlink = new SolidColorBrush(Color.FromRgb(224, 196, 31));

        private bool isFirstRefresh = true;

        public RxChannelVM(IDocument<IEnOceanBacNetGateway> document, RxChannel channel)
            : base(document, channel)
        {
            DisplayBoth();
            // InitBlinker must run before the telegram handler is attached, because a telegram
            // raises NewDeviceFound, and its handler starts timerBlink.
            InitBlinker();
            gateway.RxTelegramReceived += (s, e) =>
            {
                RxChannel rxChannel = e.Data as RxChannel;
                // The gateway raises this event for all channels; only an RxChannel with this view
                // model's channel number is handled.
                if (rxChannel != null && rxChannel.ChannelNumber == channel.ChannelNumber)
                {
                    DisplayVolatileImpl();
                    NewDeviceFound?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public override int ChannelNumber
        {
            get { return channel.ChannelNumber; }
        }

        /// <summary>
        /// Always Ok, whatever the channel's status is.
        /// </summary>
        public override ItemState ItemState
        {
            get { return ItemState.Ok; }
        }

        public override bool IsEmpty
        {
            get { return channel.IsEmpty; }
        }

        /// <summary>
        /// The setter discards writes; the value always comes from the channel, as with SenderID,
        /// MyID and EepText.
        /// </summary>
        public string Label
        {
            get { return channel.Label; }
            set { }
        }

        public string SenderID
        {
            get { return channel.SenderID.ToString(); }
            set { }
        }

        public string MyID
        {
            get { return channel.MyID.ToString(); }
            set { }
        }

        public string EepImage { get; private set; }

        public string EepText
        {
            get { return channel.Eep.ToString(); }
            set { }
        }

        public bool IsSimulation
        {
            get { return channel.IsSimulation; }
        }

        public int V1 { get; private set; }
        public int V2 { get; private set; }
        public int V3 { get; private set; }
        public int V4 { get; private set; }
        public int V5 { get; private set; }
        public int V6 { get; private set; }

        public ErrorCode Status { get; private set; }
        public int Signal { get; private set; }
        public int Counter { get; private set; }
        public int Elapsed { get; private set; }
        public string Name { get; private set; }

        public Value V1I { get; private set; }
        public Value V2I { get; private set; }
        public Value V3I { get; private set; }
        public Value V4I { get; private set; }
        public Value V5I { get; private set; }
        public Value V6I { get; private set; }

        public string EepTitle { get; private set; }

        protected override void DisplayConfig()
        {
            GenerateEvent(nameof(Label));
            GenerateEvent(nameof(SenderID));
            GenerateEvent(nameof(MyID));
            GenerateEvent(nameof(EepText));
            Eep eep = channel.Eep;
            // The icon is looked up only when the configuration is displayed, not on each
            // telegram.
            EepImage = Resources.EepDatabase.GetEepImage(eep.Rorg, eep.Func, eep.Type);
            GenerateEvent(nameof(EepImage));

            GenerateEvent(nameof(IsSimulation));

            // Displaying the configuration also refreshes the live values, so both stay in step.
            DisplayVolatileImpl();
        }

        private void DisplayVolatileImpl()
        {
            V1 = channel.V1;
            V2 = channel.V2;
            V3 = channel.V3;
            V4 = channel.V4;
            V5 = channel.V5;
            V6 = channel.V6;
            GenerateEvent(nameof(V1));
            GenerateEvent(nameof(V2));
            GenerateEvent(nameof(V3));
            GenerateEvent(nameof(V4));
            GenerateEvent(nameof(V5));
            GenerateEvent(nameof(V6));

            Status = channel.Status;
            Signal = channel.Signal;
            Counter = channel.Counter;
            Elapsed = channel.Elapsed;
            Name = channel.Label;
            GenerateEvent(nameof(Status));
            GenerateEvent(nameof(Signal));
            GenerateEvent(nameof(Counter));
            GenerateEvent(nameof(Elapsed));
            GenerateEvent(nameof(Name));

            GenerateEvent(nameof(IsEmpty));

            // The ints are cast to ushort for decoding, so in the default unchecked context only
            // the low 16 bits remain: 70000 becomes 4464.
            ushort[] data = new[]
            {
                channel.V1,
                channel.V2,
                channel.V3,
                channel.V4,
                channel.V5,
                channel.V6
            }.Select(n => (ushort)n).ToArray();

            // Indexing expects the factory to return at least six values, in V1 to V6 order; fewer
            // would throw.
            var values = valuesFactory.CreateValues(channel.Eep, data);
            int i = 0;
            V1I = values[i++]; GenerateEvent(nameof(V1I));
            V2I = values[i++]; GenerateEvent(nameof(V2I));
            V3I = values[i++]; GenerateEvent(nameof(V3I));
            V4I = values[i++]; GenerateEvent(nameof(V4I));
            V5I = values[i++]; GenerateEvent(nameof(V5I));
            V6I = values[i++]; GenerateEvent(nameof(V6I));

            // EepTitle comes from the decoded values' Label, not from the channel label.
            EepTitle = values.Label;
            GenerateEvent(nameof(EepTitle));
        }

        protected override void DisplayVolatile()
        {
            DisplayVolatileImpl();
        }

        public Brush BlinkElementColor { get; private set; }

        public event EventHandler NewDeviceFound;

        private void InitBlinker()
        {
            clBlink.Freeze();
            // Each NewDeviceFound shows the flash brush and starts the timer.
            NewDeviceFound += (s, e) =>
            {
                BlinkElementColor = clBlink;
                GenerateEvent(nameof(BlinkElementColor));
                timerBlink.Start();
            };

            timerBlink = new DispatcherTimer(DispatcherPriority.Render);
            timerBlink.Interval = TimeSpan.FromMilliseconds(222);
            // The tick stops its own timer, so each flash is one tick long and then returns to
            // transparent.
            timerBlink.Tick += (s, ee) =>
            {
                BlinkElementColor = Brushes.Transparent;
                GenerateEvent(nameof(BlinkElementColor));
                (s as DispatcherTimer).Stop();
            };

            isFirstRefresh = true;
        }
    }
}
