/*
 * Abstract base for a document that holds a content object of type T together with an undo/redo
 * history; the one-argument constructor builds that history over the same content, sized by
 * historySize.
 */
using Nortaza.UndoRedo;

namespace Nortaza.Documents
{
    public abstract class Document<T> : IDocument<T>
    {
        private const int historySize = 666;

        public Document(T content) : this(content, new UndoRedoHistory<T>(content, historySize))
        {
        }
        public Document(T content, UndoRedoHistory<T> undoRedo)
        {
            this.Content = content;
            this.UndoRedoHistory = undoRedo;
        }

        public string FileName { get; set; }
        /// <summary>
        /// Only derived classes can set this, and each decides how changes are detected.
        /// </summary>
        public abstract bool HasChanges { get; protected set; }
        public T Content { get; }
        public UndoRedoHistory<T> UndoRedoHistory { get; }
    }
}
