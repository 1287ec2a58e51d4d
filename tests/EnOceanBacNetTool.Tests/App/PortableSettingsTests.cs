/*
 * Tests PortableSettings, which a test attaches just by constructing it with a settings object.
 * After that, the settings object saves to and loads from userSettings.xml in the current
 * directory. Each test moves to a fresh temporary directory that is deleted afterwards. Values
 * saved through one Settings are read back through a new one, so they come from the file and not
 * from memory. The cases cover plain values, null strings, unknown entries, an XML-serialized
 * collection, and a save whose file cannot be written.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Linq;
using EnOceanBacNetTool.Properties;
using Nortaza.Configuration;
using Xunit;

namespace EnOceanBacNetTool.Tests.App
{
    /// <summary>Settings with a value that the settings provider writes as XML.</summary>
    public sealed class ListSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public StringCollection Names
        {
            get { return (StringCollection)this["Names"]; }
            set { this["Names"] = value; }
        }
    }

    public class PortableSettingsTests
    {
        /// <summary>Runs the test in a new current directory, where PortableSettings keeps userSettings.xml.</summary>
        private static void InNewDirectory(Action<string> test)
        {
            // The current directory belongs to the whole process, so it is restored in finally
            // even when the test throws.
            string previous = Environment.CurrentDirectory;
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Environment.CurrentDirectory = directory;
            try
            {
                test(Path.Combine(directory, "userSettings.xml"));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                // Recursive, because the last test leaves a directory rather than a file at the
                // settings path.
                Directory.Delete(directory, true);
            }
        }

        private static Settings Portable(Settings settings)
        {
            // The PortableSettings instance is not kept; the tests rely only on what its
            // constructor does to settings.
            new PortableSettings(settings);
            return settings;
        }

        [Fact]
        public void SaveWritesUserSettingsXmlThatFreshSettingsReadBack()
        {
            InNewDirectory(file =>
            {
                var settings = Portable(new Settings());
                settings.BaudRate = 9600;
                settings.Parity = Parity.Even;
                settings.SlaveAddress = 17;
                settings.PortName = "COM7";
                settings.Save();
                Assert.True(File.Exists(file));

                var fresh = Portable(new Settings());
                Assert.Equal(9600, fresh.BaudRate);
                Assert.Equal(Parity.Even, fresh.Parity);
                Assert.Equal(17, fresh.SlaveAddress);
                Assert.Equal("COM7", fresh.PortName);
                // StopBits was never set and is expected to load as StopBits.One.
                Assert.Equal(StopBits.One, fresh.StopBits);

                // A null value is saved as an empty one, and the other values are saved with it.
                fresh.PortName = null;
                fresh.StopBits = StopBits.Two;
                fresh.Save();
                var again = Portable(new Settings());
                // Null is read back as an empty string, not null.
                Assert.Equal("", again.PortName);
                Assert.Equal(StopBits.Two, again.StopBits);
                Assert.Equal(9600, again.BaudRate);
            });
        }

        [Fact]
        public void LoadSkipsUnknownSettingsAndKeepsEmptyValuesEmpty()
        {
            InNewDirectory(file =>
            {
                // Renamed matches no property of Settings, and loading must skip it without
                // failing; the empty value element must give an empty string.
                File.WriteAllText(file,
                    "<userSettings><EnOceanBacNetTool.Properties.Settings>" +
                    "<setting name='Renamed' serializeAs='String'><value>x</value></setting>" +
                    "<setting name='BaudRate' serializeAs='String'><value>9600</value></setting>" +
                    "<setting name='PortName' serializeAs='String'><value /></setting>" +
                    "</EnOceanBacNetTool.Properties.Settings></userSettings>");

                var settings = Portable(new Settings());
                Assert.Equal(9600, settings.BaudRate);
                Assert.Equal("", settings.PortName);
            });
        }

        [Fact]
        public void XmlSerializedValueRoundTrips()
        {
            InNewDirectory(file =>
            {
                var settings = new ListSettings();
                new PortableSettings(settings);
                // The collection is marked SettingsSerializeAs.Xml, so this covers the XML form
                // rather than a plain string value.
                settings.Names = new StringCollection { "first", "second" };
                settings.Save();

                var fresh = new ListSettings();
                new PortableSettings(fresh);
                Assert.Equal(new[] { "first", "second" }, fresh.Names.Cast<string>());
            });
        }

        [Fact]
        public void StandardSaveRunsWhenTheFileCannotBeWritten()
        {
            InNewDirectory(file =>
            {
                // A directory at the file's path makes writing userSettings.xml fail.
                Directory.CreateDirectory(file);
                var settings = Portable(new Settings());
                bool standardSaveCancelled = true;
                settings.SettingsSaving += (s, e) =>
                {
                    // Cancel as it arrives here is what the handlers that ran before this one
                    // decided; false means the standard save was let through.
                    standardSaveCancelled = e.Cancel;
                    // Keeps this test out of the user's own settings.
                    e.Cancel = true;
                };
                settings.Save();
                Assert.False(standardSaveCancelled);
            });
        }
    }
}
