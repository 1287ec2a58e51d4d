/*
 * Contract for a device link that lists devices, lets one be selected, connects asynchronously and
 * disconnects. It reports its state through properties, change notifications and events, and keeps
 * traffic counters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Nortaza.Data;

namespace Nortaza.IO.Communication
{
    public interface ICommunicator : INotifyPropertyChanged
    {
        CommCounters Counters { get; }
        List<string> DeviceList { get; }
        string SelectedDevice { get; set; }
        event System.EventHandler DeviceInitialized;
        event System.EventHandler DeviceDisconnected;
        bool IsConnected { get; }
        ConnectionInfo Status { get; }
        Task ConnectAsync();
        void Disconnect();
        event ConnectedEventHandler OnConnected;
        event DisconnectedEventHandler OnDisconnected;
    }
}
