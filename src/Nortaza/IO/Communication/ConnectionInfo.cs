/*
 * Immutable result of a connection attempt: either a given state, or the Error state together with
 * an error message.
 */
namespace Nortaza.IO.Communication
{
    public sealed class ConnectionInfo
    {
        public ConnectionInfo(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        /// <summary>
        /// Setting an error message always sets the state to Error; the other constructor leaves
        /// ErrorMessage null.
        /// </summary>
        public ConnectionInfo(string errorMessage)
        {
            ConnectionState = ConnectionState.Error;
            ErrorMessage = errorMessage;
        }

        public ConnectionState ConnectionState { get; }

        public string ErrorMessage { get; }
    }
}
