namespace Nortaza.Data
{
    /// <summary>
    /// Same signature as Nortaza.UndoRedo.ProgressChangedEventHandler, but in a different
    /// namespace.
    /// </summary>
    public delegate void ProgressChangedEventHandler(object sender, MyProgressChangedEventArgs e);

}
