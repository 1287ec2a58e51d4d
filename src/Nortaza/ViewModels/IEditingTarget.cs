/*
 * Edit commands a view can route; each Can property says whether the undo, redo, clipboard or
 * delete action of the same name is available.
 */
namespace Nortaza.ViewModels
{
    public interface IEditingTarget
    {
        bool CanUndo { get; }
        bool CanRedo { get; }
        bool CanCopy { get; }
        bool CanPaste { get; }
        bool CanCut { get; }
        bool CanDelete { get; }

        void Undo();
        void Redo();
        void Copy();
        void Paste();
        void Cut();
        void Delete();
    }
}
