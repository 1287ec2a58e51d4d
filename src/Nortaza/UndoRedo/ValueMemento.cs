/*
 * Records one value of a target through a getter at construction. Restoring first records the
 * target's current value in a new memento and then writes the stored value back, so the returned
 * memento undoes the restore.
 */
using System;

namespace Nortaza.UndoRedo
{
    /// <summary>Стойност на <see cref="IMemento"/> за дадена стойност</summary>
    [Serializable]
    public class ValueMemento<TTarget, TValue> : IMemento<TTarget>
    {
        private readonly Func<TTarget, TValue> getter;
        private readonly Action<TTarget, TValue> setter;

        public ValueMemento(TTarget target, Func<TTarget, TValue> getter, Action<TTarget, TValue> setter)
        {
            this.getter = getter;
            this.setter = setter;
            this.Value = getter(target);
        }

        IMemento<TTarget> IMemento<TTarget>.Restore(TTarget target)
        {
            // The new memento must be built before the setter runs so that it captures the value
            // being replaced; in the other order it would capture the restored value, and undoing
            // the restore would change nothing.
            ValueMemento<TTarget, TValue> memento = new ValueMemento<TTarget, TValue>(target, this.getter, this.setter);
            this.setter(target, this.Value);
            return memento;
        }

        public TValue Value { get; }
    }
}
