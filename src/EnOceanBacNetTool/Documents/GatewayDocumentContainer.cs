/*
 * A typed container for gateway documents that passes the document to its base class and adds
 * nothing.
 */
using System.Windows;
using Nortaza.Documents;
using Nortaza.Gateway;

namespace EnOceanBacNetTool.Documents
{
    public class GatewayDocumentContainer : DocumentContainer<IEnOceanBacNetGateway>
    {
        public GatewayDocumentContainer(IDocument<IEnOceanBacNetGateway> document) : base(document)
        {
        }
    }
}
