/*
 * Contracts for documents that hold content of type T with a file name, change flag and undo/redo
 * history, and for containers that expose one document.
 */
using Nortaza.UndoRedo;

namespace Nortaza.Documents
{
    public interface IDocumentContainer
    {
        object Document { get; }
    }

    public interface IDocumentContainer<T>
    {
        IDocument<T> Document { get; }
    }

    public interface IDocument<T>
    {
        string FileName { get; set; }
        T Content { get; }
        bool HasChanges { get; }


        UndoRedoHistory<T> UndoRedoHistory { get; }
    }
}
