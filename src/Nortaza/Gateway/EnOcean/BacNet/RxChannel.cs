using System;
using System.Xml.Serialization;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    /// <summary>
    /// A receive channel: the configuration that maps an EnOcean sensor to the gateway's values,
    /// and the volatile values of its last telegram. XmlSerializer carries the configuration and
    /// the channel number only.
    /// </summary>
    public class RxChannel
    {
        private int updateLevel;
        private bool refreshHeld;

        /// <summary>-1 until a channel slot numbers it.</summary>
        public int ChannelNumber { get; set; } = -1;

        /// <summary>0 for an empty channel.</summary>
        public int IsAssigned { get; set; }
        public string Label { get; set; } = "";
        public EnOceanID SenderID { get; set; }
        /// <summary>The ID that the gateway sends with for this channel.</summary>
        public EnOceanID MyID { get; set; }
        public Eep Eep { get; set; }
        /// <summary>Serialized as its number, as XmlSerializer refuses a number with no name.</summary>
        [XmlIgnore]
        public Manufacturer Manufacturer { get; set; } = Manufacturer.None;
        [XmlElement(nameof(Manufacturer))]
        public int ManufacturerNumber { get => (int)Manufacturer; set => Manufacturer = (Manufacturer)value; }
        public bool IsSimulation { get; set; }

        public bool IsEmpty => IsAssigned == 0;

        [XmlIgnore]
        public int V1 { get; internal set; }
        [XmlIgnore]
        public int V2 { get; internal set; }
        [XmlIgnore]
        public int V3 { get; internal set; }
        [XmlIgnore]
        public int V4 { get; internal set; }
        [XmlIgnore]
        public int V5 { get; internal set; }
        [XmlIgnore]
        public int V6 { get; internal set; }
        [XmlIgnore]
        public ErrorCode Status { get; internal set; }
        /// <summary>Signal strength of the last telegram in dBm.</summary>
        [XmlIgnore]
        public int Signal { get; internal set; }
        /// <summary>Telegrams received since the gateway started.</summary>
        [XmlIgnore]
        public int Counter { get; internal set; }
        /// <summary>Seconds since the last telegram.</summary>
        [XmlIgnore]
        public int Elapsed { get; internal set; }

        /// <summary>Raised with RxChannels when the configuration is taken from another channel.</summary>
        public event EventHandler<DataRefreshedEventArgs> DataRefreshed;

        public bool ConfigEquals(RxChannel other)
        {
            return other != null
                && IsAssigned == other.IsAssigned
                && Label == other.Label
                && SenderID == other.SenderID
                && MyID == other.MyID
                && Eep.Equals(other.Eep)
                && Manufacturer == other.Manufacturer
                && IsSimulation == other.IsSimulation;
        }

        /// <summary>A copy of the configuration and values, without listeners.</summary>
        public RxChannel Clone()
        {
            var clone = (RxChannel)MemberwiseClone();
            clone.DataRefreshed = null;
            clone.updateLevel = 0;
            clone.refreshHeld = false;
            return clone;
        }

        /// <summary>Takes every configuration field but the channel number.</summary>
        public void GetConfigFrom(RxChannel other)
        {
            IsAssigned = other.IsAssigned;
            Label = other.Label;
            SenderID = other.SenderID;
            MyID = other.MyID;
            Eep = other.Eep;
            Manufacturer = other.Manufacturer;
            IsSimulation = other.IsSimulation;
            OnDataRefreshed();
        }

        /// <summary>Holds DataRefreshed back until the matching EndUpdate.</summary>
        public void BeginUpdate()
        {
            updateLevel++;
        }

        public void EndUpdate()
        {
            if (--updateLevel == 0 && refreshHeld)
            {
                refreshHeld = false;
                OnDataRefreshed();
            }
        }

        private void OnDataRefreshed()
        {
            if (updateLevel > 0)
                refreshHeld = true;
            else
                DataRefreshed?.Invoke(this, new DataRefreshedEventArgs(DataRefreshedType.RxChannels));
        }
    }
}
