/*
 * Carries a ProgressInfo snapshot to progress handlers, and the inherited Cancel flag lets a
 * handler ask the sender to stop.
 */
using System.ComponentModel;

namespace Nortaza.UndoRedo
{
    public class MyProgressChangedEventArgs : CancelEventArgs
    {
        public MyProgressChangedEventArgs(ProgressInfo progressInfo)
        {
            ProgressInfo = progressInfo;
        }

        public ProgressInfo ProgressInfo { get; }

    }
}
