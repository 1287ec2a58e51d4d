/*
 * Keeps application settings in an XML file instead of the standard per-user store. The
 * constructor hooks the settings object's load and save events. After the standard provider loads,
 * values found in the file overwrite the loaded ones. On save, the whole property set is written
 * to the file and the standard save is cancelled. The file holds a userSettings root, an element
 * named by the settings class's full type name, and one setting element per property with its
 * name, serialization mode and provider text, which is the layout ReloadPortable reads back.
 */
using System;
using System.Configuration;
using System.Windows;
using System.IO;
using System.Xml;

namespace Nortaza.Configuration
{
    public sealed class PortableSettings
    {
        private readonly ApplicationSettingsBase settings;
        /// <summary>
        /// A relative name, so the file is looked up in the process's current directory.
        /// </summary>
        private readonly string fileName = fileNameDefault;
        private static readonly string fileNameDefault = "userSettings.xml";

        public static void ReloadPortable(ApplicationSettingsBase settings, string fileName)
        {
            // With no file there is nothing to overlay, and the values from the standard provider
            // stay as loaded.
            if (!File.Exists(fileName))
                return;

            XmlReaderSettings xrs = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(fileName, xrs))
            {
                while (reader.Read())
                {
                    // ReadSettingsProperties then reads every remaining node to the end of the
                    // document, so this outer loop stops after the first matching element.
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
            // Create overwrites any existing file, so each save replaces the whole file with the
            // current values.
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
            // Every property value is written, including ones still at their defaults, each as a
            // setting element holding one value element.
            foreach (var item in settings.PropertyValues)
            {
                SettingsPropertyValue property = item as SettingsPropertyValue;
                xw.WriteStartElement("setting");
                xw.WriteAttributeString("name", property.Name);
                xw.WriteAttributeString("serializeAs", property.Property.SerializeAs.ToString());
                xw.WriteStartElement("value");
                // The provider's text for the value, as the load hands it back through
                // SerializedValue; a null value is written empty.
                object serializedValue = property.SerializedValue;
                // Binary-serialized values arrive as a byte array and are stored as base64 text;
                // string and XML serialized values are written as the text they already are.
                xw.WriteString(serializedValue is byte[] bytes ? Convert.ToBase64String(bytes) : (string)serializedValue);
                xw.WriteEndElement();
                xw.WriteEndElement();
            }
        }

        private static void ReadSettingsProperties(ApplicationSettingsBase settings, XmlReader xr)
        {
            string propertyName = "";
            object propertyValue = null;
            SettingsSerializeAs serializeAs = SettingsSerializeAs.String;
            // Holds the most recent start tag, so text counts as a value only while the last
            // opened element was value.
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
                            // An empty value element has no text, so each setting starts empty.
                            propertyValue = "";
                            // Enum.Parse throws when the attribute is missing or not a
                            // SettingsSerializeAs name; the exception leaves ReloadPortable, and
                            // settings applied before it stay applied.
                            serializeAs = (SettingsSerializeAs)Enum.Parse(typeof(SettingsSerializeAs), xr.GetAttribute("serializeAs"));
                        }
                        break;
                    case XmlNodeType.Text:
                        if (elementName == "value")
                        {
                            propertyValue = xr.Value;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (xr.Name == "setting")
                        {
                            // A setting name that the settings no longer define is skipped.
                            SettingsPropertyValue spv = settings.PropertyValues[propertyName];
                            if (spv == null)
                                break;
                            // String properties take the text as the live value directly; every
                            // other type gets it as SerializedValue, which the settings framework
                            // deserializes by the stored SerializeAs mode when the value is next
                            // read.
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
            // Settings load on first property access, so this instance must exist before then for
            // the first load to be overlaid by the file.
            settings.SettingsLoaded += SettingsLoadedEventHandler;
            settings.SettingsSaving += SettingsSavingEventHandler;
        }

        private void SettingsLoadedEventHandler(object sender, SettingsLoadedEventArgs e)
        {
            // Any failure while reading is dropped, leaving whatever values were applied before
            // it.
            try
            {
                ReloadPortable(settings, fileName);
            }
            catch (Exception)
            {
            }
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Once the XML file is written, cancelling stops the standard save to user.config; if
            // it can't be written, the standard save keeps the settings.
            try
            {
                SavePortable(settings, fileName);
                e.Cancel = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
