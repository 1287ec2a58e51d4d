/*
 * Handler type for a communicator's OnConnected event, with plain EventArgs.
 */
using System;

namespace Nortaza.IO.Communication
{
    public delegate void ConnectedEventHandler(object sender, EventArgs e);
}
