/*
 * Supplies property-change notification for a channel details view: GenerateEvent raises
 * PropertyChanged for the given property name, but only while a handler is subscribed.
 */
using Nortaza.Gateway.EnOcean.BacNet;
using System.ComponentModel;

namespace EnOceanBacNetTool.ViewModels
{
    internal class ChannelDetailsVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void GenerateEvent(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
