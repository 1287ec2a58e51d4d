/*
 * Lets the user pick an EEP with three linked combo boxes, RORG then FUNC then TYPE, filled from
 * EepDatabase, and shows the image for the chosen triple. Picking a RORG loads its FUNC list and
 * selects the first entry, which in turn loads the TYPE list and selects its first entry. A TYPE
 * pick builds EepImage and raises the control's own SelectionChanged. The Rorg, Func and Type
 * properties select matching entries from code and must be set in that order, because each lower
 * list is loaded only by the selection above it. Two flags, selectionChanged and
 * selectionChangedEnabled, decide when SelectionChanged is passed on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace EnOceanBacNetTool.Views
{


    /// <summary>
    /// EepSelector.xaml 的交互逻辑
    /// </summary>
    public partial class EepSelector : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Used as the index selected after a list reload and as the number stored when a selection
        /// is cleared. The setters also compare the last visited index with it to detect a one-item
        /// list.
        /// </summary>
        const int defaultValue = 0;

        private int _rorg = 0;
        private int _func = 0;
        private int _type = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each list mirrors the entries in its combo box, and the setters search it by Number to
        /// find the index to select.
        /// </summary>
        private IEnumerable<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem> rorgList;
        readonly IEnumerable<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem> defaultRorgList  = new List<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem>();
        private IEnumerable<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem> funcList;
        readonly IEnumerable<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem> defaultFuncList  = new List<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem>();
        private IEnumerable<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem> typeList;
        readonly IEnumerable<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem> defaultTypeList = new List<EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem>();
        readonly string nullEepImage = EnOceanBacNetTool.Resources.EepDatabase.GetEepImage(defaultValue, defaultValue, defaultValue);
        /// <summary>
        /// selectionChanged is sticky: a setter that changes a value, or a TYPE pick, turns it on,
        /// and only a raised SelectionChanged turns it off. selectionChangedEnabled is lowered
        /// while the Rorg and Func setters move a selection, to hold the event back during the
        /// cascade.
        /// </summary>
        bool selectionChanged = false;
        bool selectionChangedEnabled = true;
        public EepSelector()
        {
            InitializeComponent();
            DataContext = this;
            rorgList = defaultRorgList;
            funcList = defaultFuncList;
            typeList = defaultTypeList;
            EepImage = nullEepImage;
            // Only the RORG list is loaded here. FUNC and TYPE stay on their empty lists until a
            // RORG is selected.
            rorgList = EnOceanBacNetTool.Resources.EepDatabase.GetRorgs();
            ComboBox_Rorg.ItemsSource = rorgList;
        }

        public int Rorg
        {
            get
            {
                return _rorg;
            }
            set
            {
                // A later write of the same value does not clear a change already recorded.
                if (!selectionChanged) selectionChanged = (_rorg != value);
                _rorg = value;

                var list = ComboBox_Rorg;
                var items = rorgList;
                int selectIndex = -1;
                int idx = -1;
                foreach (var item in items)
                {
                    idx++;
                    if (item.Number == value)
                    {
                        selectIndex = idx;
                        break;
                    }
                }
                // idx ends at the last item visited, so with no match it equals count minus one.
                // The fallback fires only for a one-item list: for a list holding {5} and value 7,
                // idx is 0 and selectIndex is -1, so that single item is selected and _rorg
                // becomes 5. With three items and no match, SelectedIndex becomes -1 and the
                // selection is cleared.
                if (idx == defaultValue && selectIndex == -1)
                {
                    selectIndex = defaultValue;
                    _rorg = items.First().Number;
                }

                // Moving the selection runs the RORG handler, which reloads FUNC and TYPE and ends
                // in the TYPE handler. With the flag lowered, that handler's call to
                // OnSelectionChanged raises nothing and leaves selectionChanged set.
                selectionChangedEnabled = false;
                list.SelectedIndex = selectIndex;
                selectionChangedEnabled = true;

                GenerateEvent("Rorg");
            }
        }
        public int Func
        {
            get
            {
                return _func;
            }
            set
            {
                if (!selectionChanged) selectionChanged = (_func != value);
                _func = value;

                var list = ComboBox_Func;
                // funcList holds the FUNCs of the RORG selected before this call, so Rorg has to
                // be set first.
                var items = funcList;
                int selectIndex = -1;
                int idx = -1;
                foreach (var item in items)
                {
                    idx++;
                    if (item.Number == value)
                    {
                        selectIndex = idx;
                        break;
                    }
                }
                if (idx == defaultValue && selectIndex == -1)
                {
                    selectIndex = defaultValue;
                    _func = items.First().Number;
                }

                selectionChangedEnabled = false;
                list.SelectedIndex = selectIndex;
                selectionChangedEnabled = true;

                GenerateEvent("Func");
            }
        }
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (!selectionChanged) selectionChanged = (_type != value);
                _type = value;
                // Unlike in Rorg and Func, this selection is not guarded, so the TYPE handler can
                // raise SelectionChanged itself.
                var list = ComboBox_Type;
                var items = typeList;
                int selectIndex = -1;
                int idx = -1;
                foreach (var item in items)
                {
                    idx++;
                    if (item.Number == value)
                    {
                        selectIndex = idx;
                        break;
                    }
                }
                if (idx == defaultValue && selectIndex == -1)
                {
                    selectIndex = defaultValue;
                    _type = items.First().Number;
                    list.SelectedIndex = selectIndex;
                    // If the index did not move, the handler did not run, so a pending change is
                    // reported here with null sender and args. If the handler already raised the
                    // event, the flag is clear and nothing more is raised.
                    OnSelectionChanged(null, null);
                }
                else
                {
                    list.SelectedIndex = selectIndex;
                }
                GenerateEvent("Type");
            }
        }
        public string EepImage { get; private set; }

        public event SelectionChangedEventHandler SelectionChanged;

        private void GenerateEvent(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the event on only when it is not suppressed and a change is pending, then
            // clears the pending mark, so repeated calls without a new change raise it once.
            if (selectionChangedEnabled && selectionChanged)
            {
                SelectionChanged?.Invoke(sender, e);
                selectionChanged = false;
            }
        }
        private void ComboBox_Rorg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared RORG resets all three numbers to 0 and shows the image for 0-0-0.
            if (ComboBox_Rorg.SelectedItem == null)
            {
                _rorg = defaultValue;
                _func = defaultValue;
                _type = defaultValue;
                EepImage = EnOceanBacNetTool.Resources.EepDatabase.GetEepImage((byte)_rorg, (byte)_func, (byte)_type);
                GenerateEvent("EepImage");
                // Clearing the child lists also clears their selections, so their own handlers
                // repeat the reset. The setters' lists go back to empty, so Func and Type find no
                // match in the lists of the EEP shown before.
                funcList = defaultFuncList;
                typeList = defaultTypeList;
                ComboBox_Func.ItemsSource = null;
                ComboBox_Type.ItemsSource = null;
                return;
            }
            this._rorg = (ComboBox_Rorg.SelectedItem as EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem).Number;
            funcList = EnOceanBacNetTool.Resources.EepDatabase.GetFuncs((byte)_rorg);
            // Replacing ItemsSource can first clear the FUNC selection and run that handler's null
            // branch. Selecting index 0 then runs it again with the first FUNC, which reloads TYPE
            // the same way.
            ComboBox_Func.ItemsSource = funcList;
            ComboBox_Func.SelectedIndex = defaultValue;
        }

        private void ComboBox_Func_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_Func.SelectedItem == null)
            {
                _func = defaultValue;
                _type = defaultValue;
                // The RORG still selected is kept, so the image shown is for that RORG with FUNC
                // and TYPE at 0.
                EepImage = EnOceanBacNetTool.Resources.EepDatabase.GetEepImage((byte)_rorg, (byte)_func, (byte)_type);
                GenerateEvent("EepImage");
                typeList = defaultTypeList;
                ComboBox_Type.ItemsSource = null;
                return;
            }
            this._func = (ComboBox_Func.SelectedItem as EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem).Number;
            typeList = EnOceanBacNetTool.Resources.EepDatabase.GetTypes((byte)_rorg, (byte)_func);
            ComboBox_Type.ItemsSource = typeList;
            ComboBox_Type.SelectedIndex = defaultValue;
        }
        private void ComboBox_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_Type.SelectedItem == null)
            {
                _type = defaultValue;
                EepImage = EnOceanBacNetTool.Resources.EepDatabase.GetEepImage((byte)_rorg, (byte)_func, (byte)_type);
                GenerateEvent("EepImage");
                return;
            }
            // Only here, with all three numbers known, is the full image built. The change is
            // marked pending before it is passed on, so a TYPE pick is reported even when no
            // setter recorded a change.
            this._type = (ComboBox_Type.SelectedItem as EnOceanBacNetTool.Resources.EepDatabase.NumberTitleItem).Number;
            EepImage = EnOceanBacNetTool.Resources.EepDatabase.GetEepImage((byte)_rorg, (byte)_func, (byte)_type);
            GenerateEvent("EepImage");
            selectionChanged = true;
            OnSelectionChanged(sender, e);
        }
    }

}
