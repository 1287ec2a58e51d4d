/*
 * Shows an operation text with a progress bar that, while automatic progress is on, advances once
 * a second from each activation. The Cancel button cancels the assigned token source and raises
 * CancelationQueried. Null gives a variant whose Show does nothing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace EnOceanBacNetTool.Views
{
    public partial class ProgressInfoView : Window
    {
        public EventHandler CancelationQueried;

        #region Prop

        /// <summary>
        /// Each read builds a new window whose Show does nothing.
        /// </summary>
        public static ProgressInfoView Null
        {
            get
            {
                return new NullWindow();
            }
        }

        private CancellationTokenSource _cancellationTokenSource;
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return this._cancellationTokenSource;
            }
            set
            {
                // Only null disables the Cancel button; assigning a source later does not enable
                // it again.
                this._cancellationTokenSource = value;
                if (value == null)
                {
                    this.Btn_Cancel.IsEnabled = false;
                }
            }
        }

        public string OperationText
        {
            get
            {
                return this.TextBlock_Operation.Text;
            }
            set
            {
                this.TextBlock_Operation.Text = value;
            }
        }

        #endregion Prop

        #region Field

        private bool isAutoProgress = true;

        /// <summary>
        /// Tag holds the current bar value and starts at 0.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Tag = 0,
            Interval = TimeSpan.FromMilliseconds(1000),
        };

        #endregion Field

        public ProgressInfoView()
        {
            InitializeComponent();

            // Each tick adds 10, and 100 wraps to 0, so the bar shows 10, 20 up to 90 and then 0,
            // one full cycle every ten seconds.
            this.timer.Tick += (s, e) =>
            {
                var tick = (int)this.timer.Tag;
                tick += 10;
                if (tick >= 100)
                {
                    tick = 0;
                }
                this.ProgressBar_Progress.Value = tick;
                this.timer.Tag = tick;
            };
        }

        ~ProgressInfoView()
        {
        }

        /// <summary>
        /// After this call, activating the window no longer restarts the timer.
        /// </summary>
        public void DisableAutoProgress()
        {
            this.timer.Stop();
            this.isAutoProgress = false;
        }

        /// <summary>
        /// Virtual with new, so calls through a ProgressInfoView reference reach the NullWindow
        /// override, while calls through a Window reference reach Window.Show.
        /// </summary>
        public virtual new void Show()
        {
            base.Show();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.CancellationTokenSource?.Cancel();
            this.CancelationQueried?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Closing stops the timer for good.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.DisableAutoProgress();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (this.isAutoProgress)
            {
                this.timer.Start();
            }
        }

        #region NullWindow

        private class NullWindow : ProgressInfoView
        {
            public override void Show()
            {
            }
        }

        #endregion NullWindow
    }
}
