/*
 * Wraps an EnOcean–BACnet gateway as a document and sets HasChanges when the gateway reports that
 * its configuration was deserialized. Every constructor calls Initialize to hook DataRefreshed,
 * and other refresh types leave the flag unchanged.
 */
using Nortaza.Documents;
using Nortaza.Gateway;
using Nortaza.Gateway.IO;

namespace EnOceanBacNetTool.Documents
{
    public class GatewayDocument : Document<IEnOceanBacNetGateway>
    {
        /// <summary>
        /// Builds a new gateway from the factory with a null device.
        /// </summary>
        public GatewayDocument() : base(new GatewayFactory().CreateEnOceanBacNet((IDevice)null))
        {
            Initialize();
        }

        public GatewayDocument(IEnOceanBacNetGateway content) : base(content)
        {
            Initialize();
        }

        public GatewayDocument(string fileName, IEnOceanBacNetGateway content) : base(content)
        {
            FileName = fileName;
            Initialize();
        }

        public override bool HasChanges { get; protected set; }

        protected void Initialize()
        {
            Content.DataRefreshed += (s, e) =>
            {
                if (e.EventType == DataRefreshedType.DeserializeConfiguration)
                {
                    HasChanges = true;
                }
            };
        }

    }
}
