/*
 * Progress handler for the UndoRedo namespace, carrying MyProgressChangedEventArgs.
 */
using Nortaza.Data;

namespace Nortaza.UndoRedo
{
    public delegate void ProgressChangedEventHandler(object sender, MyProgressChangedEventArgs e);

}
