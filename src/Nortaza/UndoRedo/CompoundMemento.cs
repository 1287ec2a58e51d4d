/*
 * Groups several mementos so they undo as one step. Restoring replays them in reverse order and
 * gathers the memento each one returns into a new compound, which restores in the opposite
 * direction.
 */
using System;
using System.Collections.Generic;

namespace Nortaza.UndoRedo
{
    /// <summary>Покритие на няколко <see cref="IMemento"/> обекта</summary>
    [Serializable]
    public class CompoundMemento<T> : IMemento<T>
    {
        public void Add(IMemento<T> m)
        {
            this.mementos.Add(m);
        }

        public int Size
        {
            get
            {
                return this.mementos.Count;
            }
        }

        public CompoundMemento<T> Restore(T target)
        {
            CompoundMemento<T> compoundMemento = new CompoundMemento<T>();
            // Later changes are undone first. Example: with A then B added, Restore runs B and
            // then A, and the result holds B's and A's returns in that order, so restoring the
            // result runs A's return first.
            for (int i = this.mementos.Count - 1; i >= 0; i--)
            {
                compoundMemento.Add(this.mementos[i].Restore(target));
            }
            return compoundMemento;
        }

        IMemento<T> IMemento<T>.Restore(T target)
        {
            return Restore(target);
        }

        private List<IMemento<T>> mementos = new List<IMemento<T>>();
    }
}
