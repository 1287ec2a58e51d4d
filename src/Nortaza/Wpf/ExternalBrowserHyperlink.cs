/*
 * A hyperlink that hands its target to the operating system through Process.Start instead of
 * navigating inside WPF.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Nortaza.Wpf
{
    public class ExternalBrowserHyperlink:Hyperlink
    {
        public ExternalBrowserHyperlink()
        {
            this.RequestNavigate += OnRequestNavigate;
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.OriginalString);
            // Marking the event handled keeps WPF's own navigation from acting on the same link.
            e.Handled = true;
        }
    }
}
