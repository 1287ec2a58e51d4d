/*
 * Hosts the receive-channel list. The view-model constructor hands the list box and this control's
 * Dispatcher to the view model and makes it the binding source. List selection changes are
 * forwarded to the view model.
 */
using EnOceanBacNetTool.ViewModels;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean.BacNet;
using System.Windows;
using System.Windows.Controls;

namespace EnOceanBacNetTool.Views
{


    /// <summary>
    /// Interaction logic for RxChannelsView.xaml
    /// </summary>
    public partial class RxChannelsView : UserControl
    {
        readonly RxChannelsVM viewModel;

        public RxChannelsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the named list box exists before it is
        /// handed to the view model.
        /// </summary>
        public RxChannelsView(RxChannelsVM viewModel)
            : this()
        {
            this.viewModel = viewModel;
            viewModel.Selector = this.lstBx_Channels;
            viewModel.Dispatcher = this.Dispatcher;
            this.DataContext = viewModel;
        }

        private void LstBx_Channels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.OnSelectionChanged(sender, e);
        }


    }

}
