/*
 * Holds the serial-link settings per user on top of ApplicationSettingsBase. Each property reads
 * and writes its value by name through the base indexer. That indexer loads the stored user value
 * when it is first needed, and falls back to the DefaultSettingValue string, converted to the
 * property's type, when nothing is stored. All code reaches the values through the one Default
 * instance. Changes stay in memory until Save is called on that instance.
 */
namespace EnOceanBacNetTool.Properties {
    
    
    /// <summary>
    /// The user settings of the serial link. Written by hand in the form that the settings
    /// designer generates; the names match the SerialPort properties that ModbusRTUCommunicator maps.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Wrapped by Synchronized so that property reads and writes from several threads take a
        /// lock and do not interleave.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every caller gets this same instance, so a value set in one place is seen everywhere at
        /// once, before any Save.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("115200")]
        public int BaudRate {
            // Unboxes the stored object, so a stored value of another type throws
            // InvalidCastException here instead of being converted.
            get {
                return ((int)(this["BaudRate"]));
            }
            set {
                this["BaudRate"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 8 bits; the value is stored as given, with no range check.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int DataBits {
            get {
                return ((int)(this["DataBits"]));
            }
            set {
                this["DataBits"] = value;
            }
        }
        
        /// <summary>
        /// The default "None" is a member name of the Parity enum, and the settings provider
        /// converts it to that member.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::System.IO.Ports.Parity Parity {
            get {
                return ((global::System.IO.Ports.Parity)(this["Parity"]));
            }
            set {
                this["Parity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("One")]
        public global::System.IO.Ports.StopBits StopBits {
            get {
                return ((global::System.IO.Ports.StopBits)(this["StopBits"]));
            }
            set {
                this["StopBits"] = value;
            }
        }
        
        /// <summary>
        /// Held as a byte, so only 0 to 255 can be stored; the default is 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte SlaveAddress {
            get {
                return ((byte)(this["SlaveAddress"]));
            }
            set {
                this["SlaveAddress"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to true when the user configuration has no stored value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsUsb {
            get {
                return ((bool)(this["IsUsb"]));
            }
            set {
                this["IsUsb"] = value;
            }
        }
        
        /// <summary>
        /// The default "COM1" is used until another port name is set and saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string PortName {
            get {
                return ((string)(this["PortName"]));
            }
            set {
                this["PortName"] = value;
            }
        }
    }
}
