/*
 * Tracks selected channel numbers, set from one channel or a list along with the sender, and
 * exposes their count, the first one and all of them, raising SelectionChanged.
 */
using System.Collections.Generic;

namespace Nortaza.ViewModels
{
    public interface ISelectedChannelListener
    {
        void ChangeSelection(object sender, int selectedChannel);
        void ChangeSelection(object sender, IList<int> selectedChannels);
        int Count { get; }
        int FirstSelectedChannel { get; }
        IReadOnlyList<int> SelectedChannels { get; }

        event System.EventHandler SelectionChanged;
    }
}
