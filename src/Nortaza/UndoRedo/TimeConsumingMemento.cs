/*
 * Compound memento for long restores, in which each child memento carries a label. Restoring runs
 * the children newest first and raises ProgressChanged after each one, so a handler can cancel the
 * rest. The result is another TimeConsumingMemento built from the children's returned mementos and
 * labels, and it takes over the RestoreCompleted handlers so the reverse restore reports
 * completion the same way.
 */
using System;
using System.Collections.Generic;

namespace Nortaza.UndoRedo
{
    [Serializable]
    public class TimeConsumingMemento<TTarget> : IHaveProgressInfo, IMemento<TTarget>
    {
        public event Action RestoreCompleted;

        public void Add(IMemento<TTarget> m)
        {
            Add(m, string.Empty);
        }

        /// <summary>
        /// The two lists stay index-aligned, and Restore relies on infos[j] belonging to
        /// mementos[j].
        /// </summary>
        public void Add(IMemento<TTarget> m, string info)
        {
            this.mementos.Add(m);
            this.infos.Add(info);
        }

        public int Size
        {
            get
            {
                return this.mementos.Count;
            }
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public ProgressInfo ProgressInfo { get; private set; } = UndoRedo.ProgressInfo.Empty;

        public TimeConsumingMemento<TTarget> Restore(TTarget target)
        {
            // The percentage counts finished children and is rounded down by integer division.
            // Example: with 3 children the events report 33, 66 and 100. With no children the loop
            // never runs, so size is never used as a divisor.
            int i = 0;
            int size = mementos.Count;

            TimeConsumingMemento<TTarget> timeConsumingMemento = new TimeConsumingMemento<TTarget>();
            for (int j = this.mementos.Count - 1; j >= 0; j--)
            {
                timeConsumingMemento.Add(this.mementos[j].Restore(target), this.infos[j]);

                i++;
                int percent = (i * 100) / size;

                ProgressInfo = new ProgressInfo("Restoring data...", infos[j], percent);
                MyProgressChangedEventArgs e = new MyProgressChangedEventArgs(ProgressInfo);
                OnProgressChanged(e);
                // A cancel takes effect after the current child, so the returned memento holds
                // only the children already restored, and RestoreCompleted still fires.
                if (e.Cancel)
                {
                    break;
                }
            }

            // Exceptions from completion handlers are dropped here, so the restored memento is
            // still returned.
            try
            {
                RestoreCompleted?.Invoke();
            }
            catch (Exception )
            {
            }
            // Delegates are immutable, so this copies the current handler list; handlers added to
            // this memento later are not seen by the returned one.
            timeConsumingMemento.RestoreCompleted = RestoreCompleted;

            return timeConsumingMemento;
        }

        IMemento<TTarget> IMemento<TTarget>.Restore(TTarget target)
        {
            return Restore(target);
        }

        private void OnProgressChanged(MyProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        private readonly List<IMemento<TTarget>> mementos = new List<IMemento<TTarget>>();
        private readonly List<string> infos = new List<string>();
    }
}
