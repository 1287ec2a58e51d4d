/*
 * Immutable progress snapshot made of a work label, a step label and a percentage; DeriveInfo
 * copies the work label into a new snapshot for a later step.
 */
namespace Nortaza.UndoRedo
{
    public class ProgressInfo
    {
        /// <summary>
        /// Shared default with empty labels and zero percent, which TimeConsumingMemento uses
        /// before any progress is reported.
        /// </summary>
        public static readonly ProgressInfo Empty = new ProgressInfo("", "", 0);

        public ProgressInfo(string workLabel, string progressLabel, int percentage)
        {
            WorkLabel = workLabel;
            ProgressLabel = progressLabel;
            Percentage = percentage;
        }
  
        public string WorkLabel { get;  }
        public string ProgressLabel { get;  }
        public int Percentage { get;  }

        public ProgressInfo DeriveInfo(string progressLabel, int percentage)
        {
            return new ProgressInfo(WorkLabel, progressLabel, percentage);
        }

    }
}
