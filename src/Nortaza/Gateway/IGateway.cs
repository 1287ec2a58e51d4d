using System;

namespace Nortaza.Gateway
{
    /// <summary>
    /// A gateway model whose data can change; listeners learn of it through DataRefreshed.
    /// </summary>
    public interface IGateway
    {
        event EventHandler<DataRefreshedEventArgs> DataRefreshed;

        /// <summary>
        /// Holds DataRefreshed back until the matching EndUpdate, which raises each held event
        /// type once. Calls nest.
        /// </summary>
        void BeginUpdate();

        void EndUpdate();
    }
}
