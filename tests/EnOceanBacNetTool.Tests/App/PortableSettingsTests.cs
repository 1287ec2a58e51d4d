using System;
using System.IO;
using System.IO.Ports;
using EnOceanBacNetTool.Properties;
using Nortaza.Configuration;
using Xunit;

namespace EnOceanBacNetTool.Tests.App
{
    public class PortableSettingsTests
    {
        [Fact]
        public void SaveWritesUserSettingsXmlThatFreshSettingsReadBack()
        {
            string previous = Environment.CurrentDirectory;
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // PortableSettings keeps userSettings.xml in the current directory.
            Environment.CurrentDirectory = directory;
            try
            {
                var settings = new Settings();
                new PortableSettings(settings);
                settings.BaudRate = 9600;
                settings.Parity = Parity.Even;
                settings.SlaveAddress = 17;
                settings.PortName = "COM7";
                settings.Save();
                Assert.True(File.Exists(Path.Combine(directory, "userSettings.xml")));

                var fresh = new Settings();
                new PortableSettings(fresh);
                Assert.Equal(9600, fresh.BaudRate);
                Assert.Equal(Parity.Even, fresh.Parity);
                Assert.Equal(17, fresh.SlaveAddress);
                Assert.Equal("COM7", fresh.PortName);
                Assert.Equal(StopBits.One, fresh.StopBits);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(directory, true);
            }
        }
    }
}
