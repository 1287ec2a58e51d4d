/*
 * Holds the current channel selection as zero-based indexes and tells listeners when it changes.
 * ChangeSelection raises ChangeSelectionCalled, stores the non-negative indexes in the order given
 * and raises SelectionChanged with the caller as sender. While SelectionChanged handlers run,
 * further ChangeSelection calls are ignored, so a handler that updates a list can't feed its own
 * change back.
 */
using Nortaza.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Nortaza.ViewModels
{
    public class SelectedChannelListener : ISelectedChannelListener
    {
        private bool isSelectionLocked;

        public int Count => SelectedChannels.Count;

        public event EventHandler ChangeSelectionCalled;

        public event EventHandler SelectionChanged;

        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        public int FirstSelectedChannel { get; private set; } = -1;

        public IReadOnlyList<int> SelectedChannels { get; private set; } = new ReadOnlyCollection<int>(new List<int>());

        public void ChangeSelection(object sender, int selectedChannel)
        {
            List<int> selectedChannels = new List<int>() { selectedChannel };
            ChangeSelection(sender, selectedChannels);
        }

        public void ChangeSelection(object sender, IList<int> selectedChannels)
        {
            if (isSelectionLocked)
                return;
            // Raised before the null check, so a null list still raises this event before
            // throwing.
            OnChangeSelectionCalled(sender);

            if (selectedChannels == null)
                throw new ArgumentException($"The parameter can't be null.", nameof(selectedChannels));
            SelectedChannels = new ReadOnlyCollection<int>(selectedChannels.Where(ch => ch >= 0).ToList());
            // The first index as given, not the smallest: [3, -1, 5] stores [3, 5] and makes 3
            // first; an empty or all-negative list gives -1.
            FirstSelectedChannel = SelectedChannels.Count == 0 ? -1 : SelectedChannels.First();
            OnSelectionChanged(sender);
        }

        private void OnChangeSelectionCalled(object sender)
        {
            var changeSelectionCalled = ChangeSelectionCalled;
            changeSelectionCalled?.Invoke(sender, EventArgs.Empty);
        }

        private void OnSelectionChanged(object sender)
        {
            try
            {
                isSelectionLocked = true;
                var selectionChanged = SelectionChanged;
                selectionChanged?.Invoke(sender, EventArgs.Empty);
            }
            finally
            {
                isSelectionLocked = false;
            }
        }
    }
}
