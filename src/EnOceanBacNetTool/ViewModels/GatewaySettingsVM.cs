/*
 * Binds the gateway's GatewaySettings to a view: the constructor reads that object once from the
 * document's gateway, and a volatile refresh goes through the same DisplayConfig path as a
 * configuration refresh.
 */
using Nortaza.Documents;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.ViewModels;

namespace EnOceanBacNetTool.ViewModels
{
	public class GatewaySettingsVM : GatewayDataVM<IEnOceanBacNetGateway>
	{
		GatewaySettings data;

		public GatewaySettingsVM(IDocument<IEnOceanBacNetGateway> document) : base(document)
		{
			this.data = gateway.Data.GatewaySettings;
		}

		public void RestoreDefaults()
		{

		}

		public void Save()
		{

		}

		public void Cancel()
		{

		}

		protected override void DisplayConfig()
		{
		}

		protected override void DisplayVolatile()
		{
			DisplayConfig();
		}
	}
}
