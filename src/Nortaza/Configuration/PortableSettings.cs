using System;
using System.Configuration;
using System.Windows;
using System.IO;
using System.Xml;

namespace Nortaza.Configuration
{
    /// <summary>
    /// Redirects ApplicationSettingsBase load and save to an XML file named in fileName, resolved
    /// against the current working directory.
    /// </summary>
    public sealed class PortableSettings
    {
        private readonly ApplicationSettingsBase settings;
        private readonly string fileName = fileNameDefault;
        private static readonly string fileNameDefault = "userSettings.xml";

        public static void ReloadPortable(ApplicationSettingsBase settings, string fileName)
        {
            if (!File.Exists(fileName))
                return;

            XmlReaderSettings xrs = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(fileName, xrs))
            {
                while (reader.Read())
                {
                    // Every element named after the settings type starts a read;
                    // ReadSettingsProperties then reads on to the end of the document.
                    if (reader.Name == settings.GetType().FullName)
                    {
                        ReadSettingsProperties(settings, reader);
                    }
                }
            }
        }

        public static void SavePortable(ApplicationSettingsBase settings, string fileName)
        {
            XmlWriterSettings xws = new XmlWriterSettings() { Indent = true };
            using (XmlWriter xw = XmlWriter.Create(fileName, xws))
            {
                xw.WriteStartDocument();
                xw.WriteStartElement("userSettings");
                xw.WriteStartElement(settings.GetType().FullName);
                WriteSettingsProperties(settings, xw);
                xw.WriteEndElement(); // settings
                xw.WriteEndElement(); // userSettings
                xw.WriteEndDocument();
                xw.Flush();
            }
        }

        private static void WriteSettingsProperties(ApplicationSettingsBase settings, XmlWriter xw)
        {
            foreach (var item in settings.PropertyValues)
            {
                SettingsPropertyValue property = item as SettingsPropertyValue;
                xw.WriteStartElement("setting");
                xw.WriteAttributeString("name", property.Name);
                xw.WriteAttributeString("serializeAs", property.Property.SerializeAs.ToString());
                xw.WriteStartElement("value");
                // ToString on a null value throws, which makes the whole save fail.
                xw.WriteString(property.PropertyValue.ToString());
                xw.WriteEndElement();
                xw.WriteEndElement();
            }
        }

        private static void ReadSettingsProperties(ApplicationSettingsBase settings, XmlReader xr)
        {
            string propertyName = "";
            object propertyValue = null;
            SettingsSerializeAs serializeAs = SettingsSerializeAs.String;
            string elementName = "";

            while (xr.Read())
            {
                switch (xr.NodeType)
                {
                    case XmlNodeType.Element: //Start of XML element
                        elementName = xr.Name;
                        if (elementName == "setting")
                        {
                            propertyName = xr.GetAttribute("name");
                            // A setting without a serializeAs attribute makes Enum.Parse throw and
                            // stops the load.
                            serializeAs = (SettingsSerializeAs)Enum.Parse(typeof(SettingsSerializeAs), xr.GetAttribute("serializeAs"));
                        }
                        break;
                    case XmlNodeType.Text:
                        // The last text seen is kept across settings, so an empty value element
                        // gives the previous setting's value.
                        if (elementName == "value")
                        {
                            propertyValue = xr.Value;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (xr.Name == "setting")
                        {
                            // An unknown setting name gives null here and the next access throws,
                            // ending the load.
                            SettingsPropertyValue spv = settings.PropertyValues[propertyName];
                            // Strings are set directly; other types go through SerializedValue so
                            // the settings provider converts them from text.
                            if (spv.Property.PropertyType.Name == "String")
                            {
                                spv.Property.SerializeAs = serializeAs;
                                spv.PropertyValue = propertyValue;
                            }
                            else
                            {
                                spv.Property.SerializeAs = serializeAs;
                                spv.SerializedValue = propertyValue;
                            }
                        }
                        break;
                }
            }
        }

        public PortableSettings(ApplicationSettingsBase settings)
        {
            this.settings = settings;
            settings.SettingsLoaded += SettingsLoadedEventHandler;
            settings.SettingsSaving += SettingsSavingEventHandler;
        }

        private void SettingsLoadedEventHandler(object sender, SettingsLoadedEventArgs e)
        {
            try
            {
                // Load failures are swallowed, so a missing or damaged file leaves the values as
                // they were.
                ReloadPortable(settings, fileName);
            }
            catch (Exception)
            {
            }
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling stops the standard save to user.config; only the XML file is written.
            e.Cancel = true;
            try
            {
                SavePortable(settings, fileName);
            }
            catch (Exception)
            {
            }
        }
    }
}
