/*
 * Base for managers of documents built over data of type TData; subclasses supply
 * CreateImplementation to make a document from data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Nortaza.Documents
{
    public abstract class DocumentManager<TDocument, TData> where TDocument : IDocument<TData>
    {
        private List<TDocument> _documents = new List<TDocument>();

        public IEnumerable<TDocument> Documents { get;  }
        
        protected DocumentManager()
        {
            // The read-only view wraps the private list, so later changes to _documents show
            // through Documents while callers cannot modify it.
            Documents = new ReadOnlyCollection<TDocument>(_documents);
        }
    

    
        protected abstract TDocument CreateImplementation(TData data);
    }


}
