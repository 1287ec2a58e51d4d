namespace Nortaza.Gateway
{
    /// <summary>
    /// A model whose volatile data is read from its device in regular intervals.
    /// </summary>
    public interface IPollable
    {
        Poller GetPoller();
    }
}
