/*
 * Ties a view model to the gateway held as the document's content and redraws its display when the
 * gateway reports refreshed data.
 */
using Nortaza.Gateway;
using Nortaza.Documents;

namespace Nortaza.ViewModels
{
    public abstract class GatewayDataVM<TData> : DocumentVM<TData> where TData : IGateway
    {
        protected readonly TData gateway;

        public GatewayDataVM(IDocument<TData> document) : base(document)
        {
            gateway = document.Content;
            gateway.DataRefreshed += OnGatewayDataRefreshed;
        }

        internal IGateway Gateway => gateway;

        protected void DisplayBoth()
        {
            DisplayConfig();
            DisplayVolatile();
        }
        protected virtual void OnGatewayDataRefreshed(object sender, DataRefreshedEventArgs e)
        {
            // Configuration-only refreshes redraw configuration and volatile-only ones the live
            // values; any other event type does nothing here unless a subclass overrides this
            // method.
            switch (e.EventType)
            {
                case DataRefreshedType.ConfigurationOnly:
                    DisplayConfig();
                    break;

                case DataRefreshedType.VolatileOnly:
                    DisplayVolatile();
                    break;
            }
        }

        protected abstract void DisplayConfig();

        protected abstract void DisplayVolatile();
    }
}
