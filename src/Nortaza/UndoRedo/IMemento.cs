/*
 * A memento whose Restore applies saved state to a target and returns an IMemento.
 */
namespace Nortaza.UndoRedo
{
    public interface IMemento<T>
    {
        IMemento<T> Restore(T target);
    }
}
