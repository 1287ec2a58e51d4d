/*
 * Handler type for a communicator's OnDisconnected event, with plain EventArgs.
 */
using System;

namespace Nortaza.IO.Communication
{
    public delegate void DisconnectedEventHandler(object sender, EventArgs e);
}
