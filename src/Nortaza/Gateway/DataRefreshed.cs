using System;

namespace Nortaza.Gateway
{
    /// <summary>
    /// What changed in a gateway's data. The view models and the views name the same two cases
    /// differently, so each pair is one value.
    /// </summary>
    public enum DataRefreshedType
    {
        /// <summary>Settings or channel configuration changed.</summary>
        ConfigChanged,
        ConfigurationOnly = ConfigChanged,
        /// <summary>Values read by the poller changed.</summary>
        VolatileChanged,
        VolatileOnly = VolatileChanged,
        /// <summary>The configuration of one or more receive channels changed.</summary>
        RxChannels,
        /// <summary>A whole configuration was loaded into the model.</summary>
        DeserializeConfiguration,
    }

    public class DataRefreshedEventArgs : EventArgs
    {
        public DataRefreshedEventArgs(DataRefreshedType eventType)
        {
            EventType = eventType;
        }

        public DataRefreshedType EventType { get; }
    }
}
