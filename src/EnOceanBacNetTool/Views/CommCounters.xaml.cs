using System.Windows.Controls;

namespace EnOceanBacNetTool.Views
{
    /// <summary>
    /// Shows the Tx, Rx and Err counters of the communicator that is its DataContext.
    /// </summary>
    public partial class CommCounters : UserControl
    {
        public CommCounters()
        {
            InitializeComponent();
        }
    }
}
