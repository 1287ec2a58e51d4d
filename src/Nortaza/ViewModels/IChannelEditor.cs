/*
 * Channel editor contract: an editing flag, a selection listener, and events for when editing
 * starts and ends.
 */
using System;

namespace Nortaza.ViewModels
{
    public interface IChannelEditor
    {
        /// <summary>
        /// Editing is ongoing.
        /// </summary>
        bool IsEditing { get; }
        ISelectedChannelListener SelectedChannelListener { get; }

        event EventHandler ChannelEditing;
        event EventHandler ChannelEditingDone;
    }
}
