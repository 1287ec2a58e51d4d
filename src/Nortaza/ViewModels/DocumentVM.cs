/*
 * Root of the view model chain: it holds the document every derived view model reads and edits,
 * and gives them GenerateEvent to raise PropertyChanged by property name.
 */
using Nortaza.Documents;
using System;
using System.ComponentModel;
using Nortaza.Gateway;

namespace Nortaza.ViewModels
{
    public abstract class DocumentVM<TData> : INotifyPropertyChanged
    {
        protected readonly IDocument<TData> document;

        public DocumentVM(IDocument<TData> document)
        {
            // A null document fails at construction rather than at first use.
            this.document = document ?? throw new ArgumentNullException(nameof(document), $"The {nameof(document)} parameter can't be null.");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void GenerateEvent(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
