/*
 * Editing target that refuses everything: every Can property is false and every command does
 * nothing, and callers can use the shared Instance where no real target exists.
 */
using Nortaza.Data;

namespace Nortaza.ViewModels
{
    public class NullEditingTarget : IEditingTarget
    {
        private static NullEditingTarget instance = new NullEditingTarget();

        public static NullEditingTarget Instance => instance;

        public bool CanUndo => false;

        public bool CanRedo => false;

        public bool CanCopy => false;

        public bool CanPaste => false;

        public bool CanCut => false;

        public bool CanDelete => false;

        public void Copy()
        {
        }

        public void Cut()
        {
        }

        public void Delete()
        {
        }

        public void Paste()
        {
        }

        public void Redo()
        {
        }

        public void Undo()
        {
        }
    }
}
