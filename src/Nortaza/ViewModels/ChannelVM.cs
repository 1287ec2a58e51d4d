/*
 * Base view model for one channel of a gateway document: it keeps the channel object it was built
 * with, and subclasses supply its number, display state and emptiness, which the editing commands
 * use.
 */
using Nortaza.Documents;
using Nortaza.Gateway;

namespace Nortaza.ViewModels
{
    public abstract class ChannelVM<TData, TChannel> : GatewayDataVM<TData> where TData : IGateway
    {
        protected readonly TChannel channel;

        public ChannelVM(IDocument<TData> document, TChannel channel) : base(document)
        {
            this.channel = channel;
        }

        public TChannel Channel => channel;

        public abstract int ChannelNumber { get; }

        public abstract ItemState ItemState { get; }

        public abstract bool IsEmpty { get; }
    }
}
