/*
 * Stages of a connection, with Error kept apart from Disconnected.
 */
namespace Nortaza.IO.Communication
{
    public enum ConnectionState
    {
        Connecting, Connected, Disconnecting, Disconnected, Error
    }
}
