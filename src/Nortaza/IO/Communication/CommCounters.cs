/*
 * Immutable transmit, receive and error counts; each Inc method returns a new instance with one
 * count raised by one, so the owner replaces the whole object and raises one change notification
 * per step.
 */
namespace Nortaza.IO.Communication
{
    public sealed class CommCounters
    {
        public int Tx { get; }
        public int Rx { get; }
        public int Err { get; }

        public CommCounters()
        {
        }

        public CommCounters(int tx, int rx, int err)
        {
            Tx = tx;
            Rx = rx;
            Err = err;
        }

        public CommCounters IncTx()
        {
            return new CommCounters(Tx + 1, Rx, Err);
        }

        public CommCounters IncRx()
        {
            return new CommCounters(Tx, Rx + 1, Err);
        }

        public CommCounters IncErr()
        {
            return new CommCounters(Tx, Rx, Err + 1);
        }
    }
}
