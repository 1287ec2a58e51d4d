using System;

namespace Nortaza.Gateway.EnOcean
{
    /// <summary>A telegram that the gateway received: Data is the channel it was received on.</summary>
    public class RadioEventArgs : EventArgs
    {
        public RadioEventArgs(object data, DateTime time)
        {
            Data = data;
            Time = time;
        }

        public object Data { get; }
        public DateTime Time { get; }
    }
}
