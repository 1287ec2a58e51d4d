using System.Collections.Generic;

namespace Nortaza.UndoRedo
{
    /// <summary>
    /// The undo and redo stacks of one subject. Do records a memento taken before a change; Undo
    /// restores the newest one and keeps its inverse for Redo. At most historySize steps are kept,
    /// the oldest going first.
    /// </summary>
    public class UndoRedoHistory<T>
    {
        private readonly T subject;
        private readonly int historySize;
        private readonly LinkedList<IMemento<T>> undoStack = new LinkedList<IMemento<T>>();
        private readonly LinkedList<IMemento<T>> redoStack = new LinkedList<IMemento<T>>();

        public UndoRedoHistory(T subject, int historySize)
        {
            this.subject = subject;
            this.historySize = historySize;
        }

        public bool CanUndo
        {
            get { lock (undoStack) return undoStack.Count > 0; }
        }

        public bool CanRedo
        {
            get { lock (undoStack) return redoStack.Count > 0; }
        }

        /// <summary>Records a step; the redo stack is dropped.</summary>
        public void Do(IMemento<T> memento)
        {
            lock (undoStack)
            {
                Push(undoStack, memento);
                redoStack.Clear();
            }
        }

        public void Undo()
        {
            var memento = Pop(undoStack);
            if (memento != null)
                lock (undoStack)
                    Push(redoStack, memento.Restore(subject));
        }

        public void Redo()
        {
            var memento = Pop(redoStack);
            if (memento != null)
                lock (undoStack)
                    Push(undoStack, memento.Restore(subject));
        }

        public void Clear()
        {
            lock (undoStack)
            {
                undoStack.Clear();
                redoStack.Clear();
            }
        }

        private void Push(LinkedList<IMemento<T>> stack, IMemento<T> memento)
        {
            stack.AddFirst(memento);
            if (stack.Count > historySize)
                stack.RemoveLast();
        }

        private IMemento<T> Pop(LinkedList<IMemento<T>> stack)
        {
            lock (undoStack)
            {
                if (stack.Count == 0)
                    return null;
                var memento = stack.First.Value;
                stack.RemoveFirst();
                return memento;
            }
        }
    }
}
