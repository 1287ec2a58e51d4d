/*
 * Wraps one typed document and exposes it both as IDocument<T> and, through the non-generic
 * interface, as a plain object.
 */
namespace Nortaza.Documents
{
    public class DocumentContainer<T> : IDocumentContainer<T>, IDocumentContainer
    {
        public DocumentContainer(IDocument<T> document)
        {
            this.Document = document;
        }

        object IDocumentContainer.Document => Document;

        public IDocument<T> Document { get;  }
    }
}
