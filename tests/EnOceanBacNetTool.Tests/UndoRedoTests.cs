/*
 * Tests the undo history, a memento whose steps are undone as one with progress reports, the
 * channel selection listener, and lookup of channel rows by number. Box gives the history a single
 * int to change. Rows and Row are minimal view-model subclasses that supply only bounds, offset
 * and row creation, so the base class lookup can be tested.
 */
using System;
using System.Collections.Generic;
using EnOceanBacNetTool.Documents;
using Nortaza.Documents;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.UndoRedo;
using Nortaza.ViewModels;
using Xunit;

namespace EnOceanBacNetTool.Tests
{
    public class UndoRedoTests
    {
        private sealed class Box
        {
            public int Value { get; set; }
        }

        /// <summary>A channel list built as RxChannelsVM builds its rows: indexes from 0, channel numbers from 1.</summary>
        private sealed class Rows : ChannelsVM<IEnOceanBacNetGateway, RxChannel>
        {
            public Rows() : base(new GatewayDocument()) { }
            /// <summary>
            /// Indexes run from 0 to RxChannelMax - 1, one for each receive channel.
            /// </summary>
            public override MinMax IndexBounds => new MinMax(0, Consts.RxChannelMax - 1);
            protected override int ChannelOffset => Consts.ChannelOffset;
            protected override ChannelVM<IEnOceanBacNetGateway, RxChannel> CreateChannelVM(IDocument<IEnOceanBacNetGateway> document, int chNum)
                => new Row(document, document.Content.Data.Channels[chNum - ChannelOffset]);
            protected override void DisplayConfig() { }
            protected override void DisplayVolatile() { }
        }

        private sealed class Row : ChannelVM<IEnOceanBacNetGateway, RxChannel>
        {
            public Row(IDocument<IEnOceanBacNetGateway> document, RxChannel channel) : base(document, channel) { }
            public override int ChannelNumber => channel.ChannelNumber;
            public override ItemState ItemState => ItemState.Ok;
            public override bool IsEmpty => channel.IsEmpty;
            protected override void DisplayConfig() { }
            protected override void DisplayVolatile() { }
        }

        private static void Change(UndoRedoHistory<Box> history, Box box, int value)
        {
            // The memento is recorded before the assignment so it captures the old value. Recorded
            // after, undo would restore the new value.
            history.Do(box.PropertyMemento(b => b.Value));
            box.Value = value;
        }

        [Fact]
        public void UndoRestoresNewestFirstAndRedoReappliesIt()
        {
            var box = new Box();
            var history = new UndoRedoHistory<Box>(box, 10);
            Change(history, box, 1);
            Change(history, box, 2);

            history.Undo();
            Assert.Equal(1, box.Value);
            // Undo restores newest first, 2 to 1 and then 1 to 0, after which nothing is left to
            // undo.
            history.Undo();
            Assert.Equal(0, box.Value);
            Assert.False(history.CanUndo);
            history.Redo();
            Assert.Equal(1, box.Value);

            // A new change after an undo discards the redo step.
            Change(history, box, 5);
            Assert.False(history.CanRedo);
        }

        [Fact]
        public void HistoryKeepsOnlyItsSize()
        {
            var box = new Box();
            var history = new UndoRedoHistory<Box>(box, 2);
            for (int i = 1; i <= 3; i++)
                Change(history, box, i);

            // Size 2 keeps the mementos holding 1 and 2 and drops the one holding 0, so the third
            // undo does nothing and 1 remains.
            history.Undo();
            history.Undo();
            history.Undo();

            Assert.Equal(1, box.Value);
        }

        [Fact]
        public void TimeConsumingMementoUndoesItsStepsAsOneAndReportsProgress()
        {
            var box = new Box();
            var history = new UndoRedoHistory<Box>(box, 10);
            var memento = new TimeConsumingMemento<Box>();
            // Each step is added before its change, so it holds the prior value: 0, then 1.
            memento.Add(box.ValueMemento(b => b.Value, (b, v) => b.Value = v), "first");
            box.Value = 1;
            memento.Add(box.ValueMemento(b => b.Value, (b, v) => b.Value = v), "second");
            box.Value = 2;
            var progress = new List<string>();
            memento.ProgressChanged += (s, e) => progress.Add($"{e.ProgressInfo.ProgressLabel} {e.ProgressInfo.Percentage}");
            int completed = 0;
            memento.RestoreCompleted += () => completed++;
            history.Do(memento);

            history.Undo();
            Assert.Equal(0, box.Value);
            // Steps are restored last first, each reporting its label and the share done: 1 of 2
            // is 50, 2 of 2 is 100.
            Assert.Equal(new[] { "second 50", "first 100" }, progress);
            history.Redo();
            Assert.Equal(2, box.Value);
            // RestoreCompleted fires once for the undo and once for the redo.
            Assert.Equal(2, completed);
        }

        [Fact]
        public void SelectionListenerDropsNegativesAndNestedChanges()
        {
            var listener = new SelectedChannelListener();
            int changes = 0;
            listener.SelectionChanged += (s, e) =>
            {
                changes++;
                listener.ChangeSelection(this, 9);
            };

            // -1 is dropped and order is kept, so the first selected channel is 4, not the smaller
            // 2. The handler's call to select 9 during the notification is ignored and raises
            // nothing.
            listener.ChangeSelection(this, new List<int> { -1, 4, 2 });

            Assert.Equal(new[] { 4, 2 }, listener.SelectedChannels);
            Assert.Equal((4, 1), (listener.FirstSelectedChannel, changes));
            // Selecting only -1, which is dropped, leaves nothing selected, and
            // FirstSelectedChannel then reads -1.
            listener.ChangeSelection(this, -1);
            Assert.Equal(-1, listener.FirstSelectedChannel);
        }

        [Fact]
        public void ChannelListFindsEachChannelByItsNumber()
        {
            var rows = new Rows();

            Assert.Equal(1, rows.GetChannelVM(1).ChannelNumber);
            Assert.Equal(Consts.RxChannelMax, rows.GetChannelVM(Consts.RxChannelMax).ChannelNumber);
            // Channel 0 lies below the first number and is rejected with ArgumentException rather
            // than mapped to an index.
            Assert.Throws<ArgumentException>(() => rows.GetChannelVM(0));
        }
    }
}
