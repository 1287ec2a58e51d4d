/*
 * Adds clipboard, delete and undo/redo commands to a channel list shown in a ListBox. Selection
 * lives in a shared ISelectedChannelListener as zero-based indexes into ChannelVMs, kept in step
 * with the ListBox both ways. The subclass methods that read or write the gateway take channel
 * numbers, which are indexes plus ChannelOffset. The ListBox may show channels in another order,
 * so commands sort and walk channels by display position, read on the UI thread. Paste, delete,
 * undo and redo write on a background worker and set isBusy until it completes. Paste and delete
 * gather their writes into one memento, undone as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nortaza.Documents;
using Nortaza.Data;
using Nortaza.UndoRedo;
using Nortaza.IO;
using Nortaza.Gateway;
using ProgressInfo = Nortaza.Data.ProgressInfo;

namespace Nortaza.ViewModels
{
    public abstract class EditingChannelsVM<TData, TChannel> : ChannelsVM<TData, TChannel>, IEditingTarget
        where TData : IGateway
    {
        private ISelectedChannelListener _selectedChannelListener;
        private IChannelEditor _channelEditor;
        private bool _emptyVisible;


        public EditingChannelsVM(IDocument<TData> document) : base(document)
        {
        }

        public IChannelEditor ChannelEditor
        {
            get { return _channelEditor; }
            set
            {
                _channelEditor = value;
                if (_channelEditor == null)
                    return;
                // Focus returns to the row of the first selected channel once the editor reports
                // it is done.
                _channelEditor.ChannelEditingDone += (s, e) =>
                {
                    int newSelection = _selectedChannelListener.FirstSelectedChannel;
                    ListBox lb = Selector;
                    if (!IsIndexWithinBounds(newSelection))
                        return;
                    // The row is found by its view model, wherever the list shows it.
                    ListBoxItem lbi = lb.ItemContainerGenerator.ContainerFromItem(ChannelVMs[newSelection]) as ListBoxItem;
                    // ContainerFromItem gives null for a row with no generated container, such as
                    // one scrolled out of a virtualized list; focus is then left as it is.
                    if (lbi != null)
                        lbi.Focus();
                };
            }
        }

        public ListBox Selector { get; set; }

        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        public bool EmptyVisible
        {
            get { return _emptyVisible; }
            set
            {
                _emptyVisible = value;
                GenerateEvent("EmptyVisible");
            }
        }

        public ISelectedChannelListener SelectedChannelListener
        {
            get { return _selectedChannelListener; }
            set
            {
                _selectedChannelListener = value;
                _selectedChannelListener.SelectionChanged += (s, e) =>
                {
                    // A change raised by this view model came from the ListBox itself, so it is
                    // not copied back.
                    if (s == this)
                        return;
                    IReadOnlyList<int> selectedChannels = _selectedChannelListener.SelectedChannels;
                    ListBox lb = Selector;
                    if (lb.ItemsSource == null)
                        return;
                    // Any ChangeSelection call made while this handler runs, such as one from
                    // OnSelectionChanged as the ListBox selection changes, is ignored by the
                    // listener, so this copy does not loop.
                    lb.SelectedItems.Clear();
                    foreach (int item in selectedChannels)
                        if (IsIndexWithinBounds(item))
                            lb.SelectedItems.Add(ChannelVMs[item]);
                    if (lb.SelectedItem != null)
                        lb.ScrollIntoView(lb.SelectedItem);
                };
            }
        }

        /// <summary>
        /// Undo and redo are refused while a worker is running; of the Can properties, only CanCopy
        /// ignores isBusy.
        /// </summary>
        public bool CanUndo => !isBusy && document.UndoRedoHistory.CanUndo;

        public bool CanRedo => !isBusy && document.UndoRedoHistory.CanRedo;

        public bool CanCopy => SelectedChannelListener.FirstSelectedChannel > -1;

        public bool CanPaste
        {
            get
            {
                int chIndex = SelectedChannelListener.FirstSelectedChannel;
                // Paste starts at the first selected channel, so a selection is needed; the
                // clipboard is only checked for text here.
                return !isBusy && chIndex > -1 && ClipboardXml.CanPaste();
            }
        }

        public bool CanCut => !isBusy && SelectedChannelListener.FirstSelectedChannel > -1;

        public bool CanDelete
        {
            get
            {
                bool cd = false;
                foreach (int item in SelectedChannelListener.SelectedChannels)
                {
                    // True when any selected channel is not empty: with [2, 4] selected and
                    // channel 2 empty, channel 4 makes it true.
                    if (item <= -1 || ChannelVMs[item].IsEmpty)
                        continue;
                    cd = true;
                    break;
                }
                return (!isBusy && cd);
            }
        }

        public void Undo()
        {
            RestoreInBackground(document.UndoRedoHistory.Undo);
        }

        public void Redo()
        {
            RestoreInBackground(document.UndoRedoHistory.Redo);
        }

        /// <summary>
        /// Restoring writes channels to the gateway, so it runs on a worker as Paste and Delete do;
        /// on the UI thread it could wait for the communicator while a poll waits for the UI.
        /// </summary>
        private void RestoreInBackground(Action restore)
        {
            var bw = BackgroundWorkerBuilder.CreateWorkerGui(true, true);
            bw.DoWork += (s, e) => restore();
            bw.RunWorkerCompleted += (s, e) =>
            {
                // isBusy is cleared and commands requeried before the final call, so both happen
                // even if that call throws; InvalidateRequerySuggested makes WPF ask the Can
                // properties again.
                this.isBusy = false;
                CommandManager.InvalidateRequerySuggested();
                e.RaiseExceptionIfNecessary();
            };
            // Set before the worker starts, so the Can properties refuse new commands at once.
            this.isBusy = true;
            bw.RunWorkerAsync();
        }

        public void Copy()
        {
            // Copy to clipboard
            List<TChannel> orderedChannels = new List<TChannel>();
            // Channels go to the clipboard in display order as a List<TChannel>, the same type
            // Paste reads back; a failed save is ignored.
            foreach (int item in OrderByDisplayIndex(SelectedChannelListener.SelectedChannels))
            {
                TChannel channel = ChannelVMs[item].Channel;
                orderedChannels.Add(channel);
            }
            ClipboardXml.TrySave(orderedChannels);
        }

        private bool isBusy;

        public void Paste()
        {
            // restore channels from clipboard
            // The worker may not read the ListBox, so it walks a copy of its items taken here.
            List<object> displayItems = Selector.Items.Cast<object>().ToList();

            int chIndex = SelectedChannelListener.FirstSelectedChannel;
            // Precondition: a selection exists, as CanPaste checks; with FirstSelectedChannel at
            // -1 the indexer throws.
            int displayIndex = displayItems.IndexOf(ChannelVMs[chIndex]);
            List<TChannel> clipboardChannels;
            // A clipboard that does not hold an XML channel list ends in the message below
            // instead.
            if (ClipboardXml.TryLoad(out clipboardChannels))
            {
                List<int> newSelection = new List<int>();
                var bw = BackgroundWorkerBuilder.CreateWorkerGui(true, true);
                bw.DoWork += (s, e) =>
                {
                    // Collects the previous state of each overwritten channel, so the paste is
                    // undone as one step.
                    TimeConsumingMemento<TData> memento = new TimeConsumingMemento<TData>();
                    // BeginUpdate and EndUpdate bracket all writes, with EndUpdate in finally so
                    // it also runs after an exception or cancellation.
                    document.Content.BeginUpdate();
                    try
                    {
                        int prog = 0;
                        int num = clipboardChannels.Count;

                        // Restore selected items
                        foreach (TChannel channel in clipboardChannels)
                        {
                            TChannel oldChannel = ChannelVMs[chIndex].Channel;
                            // Channels equal to the clipboard copy are not rewritten and get no
                            // undo entry, but are still selected afterwards.
                            if (!CompareChannels(oldChannel, channel))
                            {
                                // The memento entry is taken before SaveChannelIndex overwrites
                                // the channel.
                                memento.Add(GetChannelMementoIndex(chIndex), $"{GetChannelTypeName()} {chIndex} restored.");
                                SaveChannelIndex(channel, chIndex);
                            }

                            newSelection.Add(chIndex);
                            prog = prog + 1;
                            // Percent done: with three clipboard channels the steps are 33, 66 and
                            // 100.
                            var progress = prog * 100 / num;
                            bw.ReportProgress(progress, new ProgressInfo("Writing channels...", $"{GetChannelTypeName()} {chIndex} written.", progress));
                            // Cancellation is checked after each write, so channels already
                            // written stay written and are still recorded for undo in finally.
                            if (bw.CancellationPending == true)
                            {
                                e.Cancel = true;
                                return;
                            }
                            // The next target is the next row shown, not the next index: with rows
                            // showing indexes 5, 2, 7 and 2 selected, three clipboard channels
                            // land on 2 and 7, and the third is dropped when the rows run out.
                            if (++displayIndex >= displayItems.Count)
                                break;
                            chIndex = ChannelVMs.IndexOf(displayItems[displayIndex] as ChannelVM<TData, TChannel>);
                        }
                    }
                    finally
                    {
                        // Only a paste that changed something goes into the undo history.
                        if(memento.Size > 0)
                        {
                            memento.RestoreCompleted += () =>
                            {
                                // After undo or redo the pasted channels are selected again;
                                // RestoreCompleted can run on a worker, so the change is sent to
                                // the UI thread through Dispatcher, which must be set.
                                Action a = () => SelectedChannelListener.ChangeSelection(null, newSelection);
                                if (!Dispatcher.CheckAccess())
                                    Dispatcher.Invoke(a);
                                else
                                    a();
                            };
                            document.UndoRedoHistory.Do(memento);
                        }
                        document.Content.EndUpdate();
                    }
                };
                bw.RunWorkerCompleted += (s, e) =>
                {
                    this.isBusy = false;
                    // The pasted channels become the selection, and after a cancel only those
                    // reached before it.
                    SelectedChannelListener.ChangeSelection(null, newSelection);
                    CommandManager.InvalidateRequerySuggested();
                    e.RaiseExceptionIfNecessary();
                };
                // Set before the worker starts, so a second command can't start another one.
                this.isBusy = true;
                bw.RunWorkerAsync();
            }
            else
                MessageBox.Show(GetMainWindow(), $"There are not any {GetChannelTypeName() }s in the clipboard.", "Paste", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }


        public void Cut()
        {
            // Copy and clear channels
            IEnumerable<int> chIndexes = OrderByDisplayIndex(SelectedChannelListener.SelectedChannels);
            List<TChannel> cutChannels = new List<TChannel>();
            foreach (int item in chIndexes)
            {
                TChannel channel = ChannelVMs[item].Channel;
                cutChannels.Add(channel);
            }
            // Channels are cleared only if the clipboard save succeeded, so a failed cut loses
            // nothing.
            if (ClipboardXml.TrySave(cutChannels))
                DeleteChannels(chIndexes);
        }

        public void Delete()
        {
            DeleteChannels(OrderByDisplayIndex(SelectedChannelListener.SelectedChannels));
        }

        private void DeleteChannels(IEnumerable<int> chIndexes)
        {
            List<int> newSelection = new List<int>();
            var bw = BackgroundWorkerBuilder.CreateWorkerGui(true, true);
            bw.DoWork += (s, e) =>
            {
                TimeConsumingMemento<TData> memento = new TimeConsumingMemento<TData>();
                document.Content.BeginUpdate();
                try
                {
                    int prog = 0;
                    // Progress is measured against the selection count, which matches chIndexes
                    // when they come from Delete or Cut: four channels give 25, 50, 75 and 100.
                    int num = SelectedChannelListener.Count;
                    // Clear selected items
                    foreach (int chIndex in chIndexes)
                    {
                        // Empty channels are neither cleared nor recorded, but stay in the new
                        // selection.
                        if (!ChannelVMs[chIndex].IsEmpty)
                        {
                            memento.Add(GetChannelMementoIndex(chIndex), $"{GetChannelTypeName()} {chIndex} restored.");
                            ClearChannelIndex(chIndex);
                        }

                        newSelection.Add(chIndex);
                        prog = prog + 1;
                        var progress = prog * 100 / num;
                        bw.ReportProgress(progress, new ProgressInfo("Deleting channels...", $"{GetChannelTypeName()} {chIndex} deleted.", progress));
                        if (bw.CancellationPending == true)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
                finally
                {
                    
                    if (memento.Size > 0)
                    {
                        memento.RestoreCompleted += () =>
                        {
                            Action a = () => SelectedChannelListener.ChangeSelection(null, newSelection);
                            if (!Dispatcher.CheckAccess())
                                Dispatcher.Invoke(a);
                            else
                                a();
                        };
                        document.UndoRedoHistory.Do(memento);
                    }
                    document.Content.EndUpdate();
                }
            };
            bw.RunWorkerCompleted += (s, e) =>
            {
                this.isBusy = false;
                CommandManager.InvalidateRequerySuggested();
                e.RaiseExceptionIfNecessary();
            };
            this.isBusy = true;
            bw.RunWorkerAsync();
        }

        private void ClearChannelIndex(int index)
        {
            // Selection index to channel number: with ChannelOffset 1, index 0 is channel 1.
            ClearChannel(index + ChannelOffset);
        }

        private IMemento<TData> GetChannelMementoIndex(int index)
        {
            return GetChannelMemento(index + ChannelOffset);
        }

        private void SaveChannelIndex(TChannel channel, int index)
        {
            SaveChannel(channel, index + ChannelOffset);
        }

        /// <summary>
        /// Indexes are sorted by their ListBox position; an index not shown gets -1 and sorts
        /// first. The sort runs at once, on the caller's thread, as a worker may not read the
        /// ListBox.
        /// </summary>
        private IEnumerable<int> OrderByDisplayIndex(IEnumerable<int> items)
        {
            // relative sort according to its display index
            return items.OrderBy(index =>
            {
                // OrderBy is stable, so rows with the same position, such as several unshown ones
                // at -1, keep their selection order.
                return Selector.Items.IndexOf(ChannelVMs[index]);
            }).ToList();
        }

        /// <summary>
        /// These channel operations take channel numbers; CompareChannels returning true means the
        /// channel needs no write.
        /// </summary>
        protected abstract void ClearChannel(int chNum);
        protected abstract bool CompareChannels(TChannel left, TChannel right);
        protected abstract IMemento<TData> GetChannelMemento(int chNum);
        protected abstract string GetChannelTypeName();
        protected abstract Window GetMainWindow();
        protected abstract void SaveChannel(TChannel channel, int chNum);

        internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty ListBox selection is not passed on, so the listener keeps its last
            // selection; otherwise the selected rows become indexes into ChannelVMs in
            // SelectedItems order.
            if (Selector.SelectedItem != null)
                SelectedChannelListener.ChangeSelection(this, Selector.SelectedItems.Cast<ChannelVM<TData, TChannel>>().Select(ch => ChannelVMs.IndexOf(ch)).ToList());
        }

    }
}
