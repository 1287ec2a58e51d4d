using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using EnOceanBacNetTool.Views;

namespace Nortaza.Data
{
    /// <summary>Builds a background worker that always supports asynchronous cancelation.</summary>
    public static class BackgroundWorkerBuilder
    {
        /// <summary>If this time period passes from the Timer.Start, the view is created and diplayed, otherwise nothing is done.</summary>
        private static readonly double ViewCreationDelay;
        /// <summary>A static field referencing the default background worker which can be used to share within the business layer.</summary>
        private static readonly BackgroundWorker defaultWorkerGui;

        /// <summary>
        /// Runs once, before first use. The delay must be assigned before the default worker is
        /// built, because each worker reads it when creating its timer; reversed, the interval
        /// would be zero.
        /// </summary>
        static BackgroundWorkerBuilder()
        {
            // 2000 ms: jobs finishing within two seconds never show the progress window.
            ViewCreationDelay = 2000d;
            defaultWorkerGui = CreateWorkerGui(true, true);
        }
        /// <summary>Used for building backgound workers which automatically handle (i.e. automatically show) modal Business-Gui progress view.</summary>
        /// <remarks>This is usually used with SlowTasks.</remarks>
        public static BackgroundWorker CreateWorkerGui(bool reportsProgress = true, bool supportsCancellation = true)
        {
            // The returned worker behaves like a plain BackgroundWorker apart from the delayed
            // progress window.
            var bw = new VisibleBackgroundWorker
            {
                WorkerReportsProgress = reportsProgress,
                WorkerSupportsCancellation = supportsCancellation
            };
            // Gui creation (with delay) and diplay (3 events are wired up)
            return bw;
        }

        /// <summary>A background worker that automatically creates and shows the associated Business-Gui modal view for a progress.</summary>
        private class VisibleBackgroundWorker : BackgroundWorker
        {
            /// <summary>Fuse for the <see cref="ProgressInfoView">Progress view</see></summary>
            /// <remarks>It waits for <see cref="ViewCreationDelay">some time</see> before creating and displaying the progress view.</remarks>
            private readonly DispatcherTimer ViewCreationTimer;
            /// <summary>A reference to the optional Progress dialog (visible after some time from the start).</summary>
            private ProgressInfoView view;
            /// <summary>A reference to the last info provided from the asynchronous thread when doing some work.</summary>
            /// <remarks>Used to provide default information for the view in case the worker reports progress too early.</remarks>
            private ProgressInfo lastInfo = ProgressInfo.Empty;

            /// <summary>Initializes a new <see cref="VisibleBackgroundWorker"/>.</summary>
            public VisibleBackgroundWorker()
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so the
                // worker must be created on the UI thread for the view to be built there.
                ViewCreationTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(ViewCreationDelay)
                };
                // Stopped first so at most one view is created per start.
                ViewCreationTimer.Tick += (s, e) =>
                {
                    (s as DispatcherTimer).Stop();
                    // Create the progress view (and change the cursor).
                    view = new ProgressInfoView();
                    // Owned by the main window so it stays in front of it.
                    view.Owner = Application.Current.MainWindow;
                    view.DisableAutoProgress();
                    view.Btn_Cancel.IsEnabled = WorkerSupportsCancellation;
                    // CancelAsync only sets CancellationPending; the job itself has to check it
                    // and stop.
                    view.CancelationQueried += (ss, ee) => CancelAsync();
                    // Set the last worker info to the view (could be available after the view's initialization already).
                    DisplayInfo(lastInfo);
                    // Shown modeless, so the tick handler returns at once.
                    view.Show();
                };
            }

            /// <summary>Raises the DoWork event (just after the final order threaded background job code is invoked the first time).</summary>
            protected override void OnDoWork(DoWorkEventArgs e)
            {
                // OnDoWork runs on the worker thread, but the timer still ticks on the dispatcher
                // it was created with.
                ViewCreationTimer.Start();

                // The timer is started before the job body, so the delay counts the whole job.
                base.OnDoWork(e);
            }

            /// <summary>Raises the ProgressChanged event (i.e. when the final order background job code calls worker.ReportProgress(int, object)).</summary>
            /// <remarks>This is a safe version of base progress-changed event.</remarks>
            protected override void OnProgressChanged(ProgressChangedEventArgs e)
            {
                // Any UserState that is not a ProgressInfo, including null, resets the view to
                // empty labels and 0 %.
                ProgressInfo
                    info = e.UserState as ProgressInfo; // now "info" reference contains the content provided as worker.ReportProgress(..., state) parameter
                if (info == null)                       // if no content was provided or it is not progress info object...
                    info = ProgressInfo.Empty;          // empty info is created
                // Also remembered, so a view created later starts from the latest state.
                DisplayInfo(info);                      // display the info (no matter wether empty or not)

                // Raise the standard Progress-Changed event
                base.OnProgressChanged(e);
            }

            /// <summary>Raises the RunWorkerCompleted event (i.e. when the final order background job code returns or throws exception).</summary>
            protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
            {
                // Close and release the progress view if it is/was being displayed (i.e. the Timer.Interval elapsed).
                if (view != null) view.Close(); view = null;
                // Don't need the Out-Of-Time timer anymore in this situation.
                ViewCreationTimer.Stop();
                // Raise the standard Run-Worker-Completed event
                base.OnRunWorkerCompleted(e);
            }

            /// <summary>Displays the given information in the progress view.</summary>
            /// <param name="info">The worker information to display.</param>
            private void DisplayInfo(ProgressInfo info)
            {
                // Stored even while no view exists; the timer tick shows this value when the view
                // appears.
                lastInfo = info;
                // Set the info (work name, progress description and percentage) to the progress view if it is being displayed.
                if (view != null)
                {
                    // Example: work "Reading" at 40 gives "Reading (40 %)".
                    view.TextBlock_Operation.Text = info.WorkLabel + String.Format(" ({0} %)", info.Percentage);
                    view.TextBlock_Progress.Text = info.ProgressLabel;
                    // Not clamped here; the progress bar coerces values outside its range.
                    view.ProgressBar_Progress.Value = info.Percentage;
                }
            }
        }
    }

    /// <summary>Provides additional general arguments for asynchronous Business-Gui progress notification.</summary>
    public class MyProgressChangedEventArgs : CancelEventArgs
    {
        /// <summary>Instantiates new progress info holding object (that is parametrized).</summary>
        public MyProgressChangedEventArgs(ProgressInfo progressInfo)
        {
            // Derived from CancelEventArgs, so a receiver can set Cancel in reply to a progress
            // report.
            ProgressInfo = progressInfo;
        }

        /// <summary>Gets the progress info reference.</summary>
        /// <value>The progress info reference.</value>
        public ProgressInfo ProgressInfo { get; }
    }

    /// <summary>Represents information about a single progress notification of an asynchronous final order background job (i.e. the work and the progress description).</summary>
    public class ProgressInfo
    {
        /// <summary>No work or progress.</summary>
        public static readonly ProgressInfo Empty = new ProgressInfo("", "", 0);

        /// <summary>Instantiates new info holding object (that is parametrized).</summary>
        public ProgressInfo(string workLabel, string progressLabel, int percentage)
        {
            // No validation: labels may be null and the percentage may be any int.
            WorkLabel = workLabel;
            ProgressLabel = progressLabel;
            Percentage = percentage;
        }
        /// <summary>Gets the name of the actual work.</summary>
        public string WorkLabel { get; }
        /// <summary>Gets the description of the progress.</summary>
        public string ProgressLabel { get; }
        /// <summary>Gets the actual progress percentage.</summary>
        public int Percentage { get; }

        /// <summary>Clones the current instance and sets its new, recalculated progress properties.</summary>
        /// <param name="progressLabel">The new description for the progress.</param>
        /// <param name="percentage">The new percentage representing the work progress.</param>
        /// <returns>The new, clone instance with the recalculated properties.</returns>
        public ProgressInfo DeriveInfo(string progressLabel, int percentage)
        {
            // Keeps WorkLabel. Example: ("Reading", "", 0).DeriveInfo("block 3", 60) gives
            // ("Reading", "block 3", 60).
            return new ProgressInfo(WorkLabel, progressLabel, percentage);
        }
    }

    public class ProgressLabels
    {
    }

    /// <summary>Provides general information about worker result of an asynchronous Business-Gui data-enrichment background job.</summary>
    public class WorkerResult
    {
        /// <summary>Instantiates new result object holding the result/exception of the background worker.</summary>
        public static WorkerResult CreateException(Exception exception)
        {
            // Result is null, so callers tell failure by Exception, not by Result.
            return new WorkerResult(null, exception);
        }

        /// <summary>Gets a new 'No result' object.</summary>
        public static WorkerResult Null
        {
            // A new instance on every read, so two reads are never the same reference.
            get { return new WorkerResult(null, null); }
        }

        public static WorkerResult CreateResult(object result)
        {
            return new WorkerResult(result, null);
        }

        /// <summary>
        /// Private so instances come only from the factory members; result and exception may both
        /// be null.
        /// </summary>
        private WorkerResult(object result, Exception exception)
        {
            Result = result;
            Exception = exception;
        }

        /// <summary>Gets the final order background job result.</summary>
        /// <value>The final order job result object.</value>
        public object Result { get; }

        /// <summary>Gets the exception the final order background job results in.</summary>
        /// <value>The exception that caused this result.</value>
        public Exception Exception { get; }

        /// <summary>Checks wheter the result of an asynchronous final order background job is an exception and if so it re-throws the exception.</summary>
        public void RaiseExceptionIfNecessary()
        {
            // Rethrown as is, so the stack trace starts at this call.
            if (Exception != null) throw Exception;
        }
    }
}
