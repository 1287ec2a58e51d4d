/*
 * Adapts the gateway's receive channels to the generic channel-editing base by supplying index
 * bounds, clearing, comparison, saving, undo mementos and a view model per RxChannel.
 */
using Nortaza.Documents;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.UndoRedo;
using Nortaza.ViewModels;
using System.Windows;
using Window = System.Windows.Window;

namespace EnOceanBacNetTool.ViewModels
{
	public class RxChannelsVM : EditingChannelsVM<IEnOceanBacNetGateway, RxChannel>
	{
		/// <summary>
		/// Valid indexes run from 0 to RxChannelMax - 1 inclusive.
		/// </summary>
		public override MinMax IndexBounds => new MinMax(0, Consts.RxChannelMax - 1);
		protected override int ChannelOffset => Consts.ChannelOffset;

		public RxChannelsVM(IDocument<IEnOceanBacNetGateway> document) : base(document)
		{
		}

		protected override void ClearChannel(int chNum)
		{
			// The cast to byte keeps only the low eight bits of chNum.
			this.document.Content.ClearRxChannel((byte)chNum);
		}

		protected override bool CompareChannels(RxChannel left, RxChannel right)
		{
			return left.ConfigEquals(right);
		}

		protected override ChannelVM<IEnOceanBacNetGateway, RxChannel> CreateChannelVM(IDocument<IEnOceanBacNetGateway> document, int chNum)
		{
			return new RxChannelVM(document, this.GetChannel(chNum));
		}

		protected override void DisplayConfig()
		{
		}

		protected override void DisplayVolatile()
		{
		}

		protected RxChannel GetChannel(int chNum)
		{
			// chNum is a channel number shifted by ChannelOffset, so channel number ChannelOffset
			// maps to the first element of Channels.
			return this.gateway.Data.Channels[chNum - this.ChannelOffset];
		}

		protected override IMemento<IEnOceanBacNetGateway> GetChannelMemento(int chNum)
		{
			// The memento reads the channel's state through Clone and restores it through
			// SaveChannel at the same channel number.
			return MementoHelpers.ValueMemento(this.document.Content,
				d => this.GetChannel(chNum).Clone(),
				(d, ch) => this.SaveChannel(ch, chNum));
		}

		protected override string GetChannelTypeName()
		{
			return typeof(RxChannel).Name;
		}

		protected override Window GetMainWindow()
		{
			return Application.Current.MainWindow;
		}

		protected override void SaveChannel(RxChannel channel, int chNum)
		{
			this.gateway.SaveRxChannel(channel, chNum);
		}
	}
}
