/*
 * Exposes the current progress and an event raised when it changes.
 */
namespace Nortaza.UndoRedo
{
    public interface IHaveProgressInfo
    {
        ProgressInfo ProgressInfo { get; }
        event ProgressChangedEventHandler ProgressChanged;
    }
}
