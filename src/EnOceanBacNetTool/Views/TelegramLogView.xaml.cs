/*
 * Shows received telegrams in a data grid and exports them to XML. Setting Gateway subscribes to
 * RxTelegramReceived, replaces LogItems with a fresh collection and creates a LogWriter bound to
 * it. Each telegram is marshalled to the UI thread, turned into a TelegramLogItem whose LogIndex
 * is the current item count, and inserted by the writer in index order. Collection changes and the
 * autoscroll menu item decide whether the grid follows the last row or keeps a row selected.
 * Export writes the items as XML attributes and puts a schema file beside the output if none is
 * there.
 */
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;


namespace EnOceanBacNetTool.Views
{
    /// <summary>
    /// Interaction logic for TelegramLogView.xaml
    /// </summary>
    public partial class TelegramLogView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Direction of a logged telegram; the handler in this view only creates Rx items.
        /// </summary>
        public enum MessageDirection
        {
            Rx, Tx
        }

        [Serializable]
        public sealed class TelegramLogItem
        {
            static int objCounter = 0;
            readonly int objIndex;
            public int LogIndex { get; set; }
            public int Channel { get; set; }
            public MessageDirection Direction { get; set; }
            public DateTime LogTime { get; set; }

            public EnOceanID SenderID { get; set; }
            public EnOceanID? DestinationID { get; set; }

            public Eep Eep { get; set; }
            public int[] Values { get; set; }
            public int V1 { get; set; }
            public int V2 { get; set; }
            public int V3 { get; set; }
            public int V4 { get; set; }
            public int V5 { get; set; }
            public int V6 { get; set; }

            public ushort? LearnButton { get; set; }

            public int? Signal { get; set; }
            public int? Counter { get; set; }
            public int? Elapsed { get; set; }

            public ErrorCode? Status { get; set; }
            public TelegramLogItem()
            {
                this.objIndex = objCounter++;
            }

            public override string ToString()
            {
                return this.GetType().Name + this.objIndex;
            }
            


            public EnOceanID RawSenderID { get; set; }
            public byte? RawRorg { get; set; }
            public byte[] RawData { get; set; }
            public ErrorCode? RawStatus { get; set; }

            // undocumented fields

            /// <summary>
            /// message count in queue
            /// </summary>
            public ushort QCount { get; set; }
            /// <summary>
            /// stopwatch in ms since start 
            /// </summary>
            public TimeSpan QStopwatch { get; set; }

            /// <summary>
            /// can be 1 or 0
            /// </summary>
            public ushort QIsFull { get; set; }

            /// <summary>
            /// messages total created by device
            /// </summary>
            public ushort QLogIndex { get; set; }
        }

        

        /// <summary>
        /// Necessary because concurrent logs need to be sorted by receiving timestamp. LogIndex is not
        /// synchronous across devices (i.e. worst case, i.e. spin rollover), therefore created 
        /// LogItems always need to be reordered according to timestamp, and with time synchronization
        /// in mind, i.e. the oldest log is the lowest index
        /// </summary>
        public class IndexItemPair
        {
            public IndexItemPair(int index, TelegramLogItem telegramLogItem)
            {
                Item = telegramLogItem;
                Index = index;
            }

            /// <summary>
            /// Sort key relative to the first item in the list; LogWriter keeps the list ascending
            /// by it.
            /// </summary>
            public int Index { get; }
            public TelegramLogItem Item { get; }
        }

        

        /// <summary>
        /// Writes log items into the bound log list, ordered by their index.
        /// </summary>
        class LogWriter
        {
            /// <summary>
            /// Per-instance number used only by ToString.
            /// </summary>
            static int objCounter = 0;
            readonly int objIndex;
            public event Action AfterWrite;
            /// <summary>
            /// Refers to the view's bound collection, so every change here shows in the grid. Adds
            /// and inserts go through the dispatcher check in Write(IndexItemPair), while ClearLog
            /// clears on the calling thread.
            /// </summary>
            readonly IList<IndexItemPair> _items;
            readonly Dispatcher _dispatcher;

            public LogWriter(IList<IndexItemPair> items, Dispatcher dispatcher)
            {
                this.objIndex = objCounter++;
                _items = items;
                _dispatcher = dispatcher;
            }

            ~LogWriter()
            {

            }

            /// <summary>
            /// Called from a menu handler, which already runs on the UI thread.
            /// </summary>
            public void ClearLog()
            {
                _items.Clear();
            }

            public override string ToString()
            {
                return base.ToString() + this.objIndex;
            }

            /// <summary>
            /// Items go through the single-item path one by one, each with its own dispatch and
            /// AfterWrite call.
            /// </summary>
            public void Write(IEnumerable<TelegramLogItem> newItems)
            {
                foreach (var item in newItems)
                {
                    this.Write(item);
                }
            }

            /// <summary>
            /// The most recent item
            /// </summary>
            /// <param name="item"></param>
            public void Write(TelegramLogItem item)
            {

                // convert LogIndex w.r.t. synchronous lowering: the lower, the earlier
                var firstIndex = _items.Count > 0 ? _items.First().Item.LogIndex : item.LogIndex;
                // E.g. if the first item has LogIndex 10 and the new one has LogIndex 14, its
                // Index is 4; with an empty list the new item gets 0.
                var index = item.LogIndex - firstIndex;

                this.Write(new IndexItemPair(index, item));
            }

            private void Write(IndexItemPair item)
            {
                // Appending is the default, replaced by an insert once the scan below finds a
                // position.
                Action write = () => _items.Add(item);
                var itemIndex = item.Index;

                // Scans from the end toward the front for the first slot whose preceding item has
                // an Index no greater than the new one, so equal indexes keep arrival order. E.g.
                // for Indexes [0, 2, 5] and a new 3: at i=3 it compares 5 (too big), at i=2 it
                // compares 2 and inserts at 2, giving [0, 2, 3, 5]. At i == 0 the item compares
                // with itself, so a smallest index goes to the front.
                for (int i = _items.Count; i >= 0; i--)
                {
                    int? lastIndex = i == 0 ? itemIndex : _items[i - 1].Index;
                    if (lastIndex <= itemIndex)
                    {
                        write = () => _items.Insert(i, item);
                        break;
                    }
                };
                
                // The insertion and the AfterWrite callback run together on one thread, so the
                // callback always sees the new item.
                var dispatchable = new Action(() => {
                    write?.Invoke();

                    if (this.AfterWrite != null)
                        this.AfterWrite();
                });

                // WPF data binding requires to run collection changes under the Dispatcher Thread
                if (!_dispatcher.CheckAccess())
                {
                    // Invoke is synchronous, so Write returns only after the item is in the list
                    // and AfterWrite has run.
                    _dispatcher.Invoke(dispatchable);
                }
                else
                {
                    dispatchable();
                }
            }
        }


        /// <summary>
        /// Writes one Item element per log item with its fields as attributes, then makes sure the
        /// schema named in xsi:noNamespaceSchemaLocation exists in the output file's directory.
        /// </summary>
        static void ExportLog(IEnumerable<TelegramLogItem> logItems, string fileName)
        {
            // The schema name is the application title followed by _telegramLogXmlSchema_V0.xsd.
            var schemaFile = string.Format("{0}_telegramLogXmlSchema_V{1}.xsd",
                App.CurrentApp.AboutProvider.Title,
                0);

            var settings = new XmlWriterSettings { Indent = true };
            // Disposing closes the file even when writing an item fails.
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("TelegramLog");

                // attributes
                writer.WriteAttributeString("appName", App.CurrentApp.AboutProvider.Title);
                writer.WriteAttributeString("appVersion", App.CurrentApp.AboutProvider.Version);
                // Export time in the round-trip ISO 8601 form.
                writer.WriteAttributeString("exportDate", DateTime.Now.ToString("O"));
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString("xsi", "noNamespaceSchemaLocation", null, schemaFile);


                // Log Items
                foreach (var item in logItems)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("Channel", item.Channel.ToString());
                    writer.WriteAttributeString("Direction", item.Direction.ToString());
                    // Item times use a fixed pattern of year-month-day and 24-hour time with
                    // milliseconds.
                    writer.WriteAttributeString("DateTime", item.LogTime.ToString(@"yyyy-MM-dd HH:mm:ss.fff"));
                    writer.WriteAttributeString("SenderID", item.SenderID.ToString());
                    // Values, LearnButton, Elapsed, Status and the Raw and Q members are not
                    // written.
                    writer.WriteAttributeString("DestinationID", item.DestinationID.NullableToString());
                    writer.WriteAttributeString("Eep", item.Eep.ToString());
                    writer.WriteAttributeString("V1", item.V1.ToString());
                    writer.WriteAttributeString("V2", item.V2.ToString());
                    writer.WriteAttributeString("V3", item.V3.ToString());
                    writer.WriteAttributeString("V4", item.V4.ToString());
                    writer.WriteAttributeString("V5", item.V5.ToString());
                    writer.WriteAttributeString("V6", item.V6.ToString());
                    writer.WriteAttributeString("Signal", item.Signal.NullableToString());
                    writer.WriteAttributeString("Counter", item.Counter.NullableToString());

                    writer.WriteEndElement();

                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }


            // Runs only after the XML is written, so a failed write throws before any schema file
            // is created.
            ExportSchemaIfNotExists(Path.Combine(Path.GetDirectoryName(fileName), schemaFile));

        }
        static void ExportSchemaIfNotExists(string fileName)
        {
            // An existing file of that name is left unchanged, even if its content differs.
            if (!File.Exists(fileName))
            {
                File.WriteAllText(fileName, Properties.Resources.TelegramLogSchema);
            }
        }


        /// <summary>
        /// Per-view number used only by ToString.
        /// </summary>
        static int objCounter = 0;
        readonly int objIndex;

        /// <summary>
        /// CreateNewLogItems replaces this collection rather than clearing it, and it raises the
        /// change notification that the setter doesn't raise.
        /// </summary>
        public ObservableCollection<IndexItemPair> LogItems { get; set; } = new ObservableCollection<IndexItemPair>();

        IEnOceanBacNetGateway _gateway;
        /// <summary>
        /// Requires a non-null value implementing IEnOceanBacNetGateway: the cast throws for other
        /// types and the subscription throws for null. The previous gateway's handler is removed
        /// first so it stops feeding this view.
        /// </summary>
        public IGateway Gateway
        {
            get { return _gateway; }
            set
            {
                if (this._gateway != null)
                {
                    _gateway.RxTelegramReceived -= OnRxTelegramReceived;
                }

                _gateway = (IEnOceanBacNetGateway)value;

                _gateway.RxTelegramReceived += OnRxTelegramReceived;

                // The writer is created after the new collection so it writes into the list that
                // is now bound; creating it earlier would target the discarded one.
                this.CreateNewLogItems();

                Writer = new LogWriter(LogItems, this.Dispatcher);
                // After each write, scrolls the last row into view only when no row is selected;
                // UpdateAutoscroll clears the selection while autoscroll is checked.
                Writer.AfterWrite += () =>
                {
                    var grid = this.DataGrid_Log;
                    if (grid.SelectedItem == null)
                    {
                        grid.ScrollIntoView(grid.Items.GetItemAt(grid.Items.Count - 1));
                    }
                };
            }
        }

        LogWriter Writer { get; set; }


        private void OnRxTelegramReceived(object sender, RadioEventArgs e)
        {
            // The log index and the item's position come from the log list, which only the UI
            // thread changes, so a telegram from the poller is logged there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnRxTelegramReceived(sender, e));
                return;
            }
            // Any payload other than an RxChannel leaves rx null, and reading its members then
            // throws.
            var rx = e.Data as RxChannel;
            // LogIndex is the count before adding, so the first telegram gets 0, the next 1, and
            // after ClearLog the count starts again at 0.
            var ti = new TelegramLogItem()
            {
                LogIndex = LogItems.Count,
                Channel = rx.ChannelNumber,
                Direction = MessageDirection.Rx,
                LogTime = e.Time,

                SenderID = rx.SenderID,
                DestinationID = null,

                Eep = rx.Eep,
                Values = new[] { rx.V1, rx.V2, rx.V3, rx.V4, rx.V5, rx.V6 },
                V1 = rx.V1,
                V2 = rx.V2,
                V3 = rx.V3,
                V4 = rx.V4,
                V5 = rx.V5,
                V6 = rx.V6,

                LearnButton = null,
                Signal = rx.Signal,
                Counter = rx.Counter,
                Elapsed = rx.Elapsed,
                Status = rx.Status,
            };

            Writer.Write(ti);
        }


        public TelegramLogView()
        {
            InitializeComponent();

            this.objIndex = objCounter++;
            this.MI_Autoscroll.IsChecked = true;

            // Replaces the initializer's collection with one that has the CollectionChanged
            // handler attached; the view is its own DataContext, so XAML binds to LogItems
            // directly.
            this.CreateNewLogItems();

            this.DataContext = this;
        }

        private void CreateNewLogItems()
        {
            this.LogItems = new ObservableCollection<IndexItemPair>();
            // The handler is attached to each new collection; a replaced collection keeps its
            // subscription but is no longer bound.
            this.LogItems.CollectionChanged += LogItems_CollectionChanged;
            GenerateEvent("LogItems");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While checked, the selection is cleared so AfterWrite keeps scrolling to the end. While
        /// unchecked, the last item is selected and shown if nothing is selected, which stops
        /// AfterWrite from scrolling because it only scrolls while SelectedItem is null.
        /// </summary>
        private void UpdateAutoscroll()
        {
            if (this.MI_Autoscroll.IsChecked)
            {
                // UnselectAll
                this.DataGrid_Log.SelectedItem = null;
            }
            else
            {
                // selectLastIfNothingSelected
                if (this.DataGrid_Log.SelectedItem == null && this.LogItems.Count > 0)
                {
                    this.DataGrid_Log.SelectedItem = this.LogItems.Last();
                    this.DataGrid_Log.ScrollIntoView(this.LogItems.Last());
                }
            }
        }

        private void MI_Export_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateAutoscroll();
            this.ExportLog();
        }

        private void MI_Clear_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateAutoscroll();
            // CollectionChanged then runs UpdateAutoscroll again.
            this.Writer.ClearLog();
        }

        private void MI_Autoscroll_Checked(object sender, RoutedEventArgs e)
        {
            // unselect all
            this.DataGrid_Log.SelectedItem = null;

            // scroll to end
            if (this.LogItems.Count > 0)
            {
                // causes an auto-select of the last element, therefore ScrollToEnd
                this.DataGrid_Log.ScrollIntoView(this.LogItems.Last());
            }
        }

        private void MI_Autoscroll_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UpdateAutoscroll();
        }

        private void ExportLog()
        {
            try
            {
                var sfd = new SaveFileDialog
                {
                    Title = "Export Log",
                    Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*",
                };

                // ShowDialog returns a nullable bool, so only an explicit true, meaning the user
                // confirmed a file, leads to an export.
                if (sfd.ShowDialog() == true)
                {
                    var fileName = sfd.FileName;
                    ExportLog(this.LogItems.Select(li => li.Item), fileName);
                }
            }
            catch (Exception ex)
            {
                // A failure from the dialog, the XML write or the schema file is shown in a
                // message box instead of propagating.
                var title = "Export Telegram Log";
                MessageBox.Show(ex.Message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void GenerateEvent(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void DataGrid_Log_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Every add, insert or clear re-applies the autoscroll state.
        /// </summary>
        private void LogItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateAutoscroll();
        }

        public override string ToString()
        {
            return base.ToString() + this.objIndex;
        }
    }
}
