/*
 * Briefly highlights a panel each time the view model reports a new device, and binds the view to
 * that view model.
 */
namespace EnOceanBacNetTool.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Nortaza.Wpf;
    using EnOceanBacNetTool.ViewModels;
    using System.Windows.Threading;

    /// <summary>
    /// NewDeviceViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class NewDeviceViewer : UserControl
    {
        private DispatcherTimer timerBlink;

        public NewDeviceViewer()
        {
            InitializeComponent();

            // Each flash lasts one 222 ms tick: the tick clears the background and stops the
            // timer.
            timerBlink = new DispatcherTimer(DispatcherPriority.Render);
            timerBlink.Interval = TimeSpan.FromMilliseconds(222);
            timerBlink.Tick += new EventHandler((object s, EventArgs ee) =>
            {
                StackPanel_Blink.Background = Brushes.Transparent;
                (s as DispatcherTimer).Stop();
            });
        }

        private readonly NewDeviceVM viewModel;

        public NewDeviceViewer(NewDeviceVM viewModel) : this()
        {
            this.viewModel = viewModel;
            // The view model's event drives the flash, and DataContext points bindings at the same
            // view model.
            viewModel.NewDeviceFound += NewDeviceFound;
            DataContext = viewModel;
        }

        /// <summary>
        /// 
        /// データ; Data
        /// </summary>
        public NewDeviceVM NewDeviceVM
        {
            get { return viewModel; }
        }

        #region event handler


        #region NewDeviceVM events
        private void NewDeviceFound(object sender, EventArgs e)
        {
            // NewDeviceFound may be raised off the UI thread, so the brush and the timer are
            // handled through the Dispatcher.
            Utility.PassToUIThread(this.Dispatcher, () =>
            {
                StackPanel_Blink.Background = new SolidColorBrush(Color.FromRgb(224, 196, 31));
                timerBlink.Start();
            });
        }
        #endregion
        #endregion
    }
}
