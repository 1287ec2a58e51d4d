using System;
using System.Collections.ObjectModel;
using System.Linq;
using Nortaza.Documents;
using Nortaza.Gateway;

namespace Nortaza.ViewModels
{
    /// <summary>
    /// Base for a list view-model holding one child view-model per channel number, built once in
    /// the constructor from IndexBounds.
    /// </summary>
    public abstract class ChannelsVM<TData, TChannel> : GatewayDataVM<TData> where TData : IGateway
    {
        public abstract MinMax IndexBounds { get; }
        protected abstract int ChannelOffset { get; }
        /// <summary>
        /// CreateChannelVMs calls the abstract IndexBounds, ChannelOffset and CreateChannelVM
        /// before the derived constructor body has run, so those overrides must not depend on
        /// derived fields set there.
        /// </summary>
        public ChannelsVM(IDocument<TData> document) : base(document)
        {
            ChannelVMs = new ObservableCollection<ChannelVM<TData, TChannel>>();
            CreateChannelVMs();
        }

        public ChannelVM<TData, TChannel> GetChannelVM(int chNum)
        {
            // Both ends of IndexBounds are inclusive. They bound indexes, so the channel number is
            // checked as its index.
            if (!IsIndexWithinBounds(chNum - ChannelOffset))
                throw new ArgumentException(
                    $"The channel number {chNum} is out of range. It must be a number from {IndexBounds.Min + ChannelOffset} to {IndexBounds.Max + ChannelOffset}.", 
                    nameof(chNum));
            // The collection is zero-based from its first element, so channel numbers are shifted
            // by ChannelOffset; with Min 0 and offset 1, channel 1 maps to element 0.
            return ChannelVMs[chNum - ChannelOffset];
        }

        public bool IsIndexWithinBounds(int index)
        {
            if (index < IndexBounds.Min || index > IndexBounds.Max)
                return false;
            return true;
        }

        public ObservableCollection<ChannelVM<TData, TChannel>> ChannelVMs { get; }

        abstract protected ChannelVM<TData, TChannel> CreateChannelVM(IDocument<TData> document, int chNum);

        private void CreateChannelVMs()
        {
            // Builds Max - Min + 1 view-models in ascending order; the collection position of each
            // one is what the rest of the code uses as a channel index.
            for (int i = IndexBounds.Min; i <= IndexBounds.Max; i++)
            {
                ChannelVMs.Add(CreateChannelVM(document, i + ChannelOffset));
            }
        }
    }
}
