/*
 * Checks rules of gateway model types that need no device: the text forms of IDs and EEPs, text
 * helpers, how the values factory turns raw registers into labelled values, XML round trips of
 * channel lists, config copying with batched refresh events, and translation lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Wpf.I18n;
using Xunit;

namespace EnOceanBacNetTool.Tests
{
    public class ModelRuleTests
    {
        [Fact]
        public void EnOceanIDParsesWhatItWritesAndRejectsOtherText()
        {
            // Written as eight uppercase hex digits, with the leading zero kept.
            var id = new EnOceanID(0x0180A3F2);

            Assert.Equal("0180A3F2", id.ToString());
            Assert.Equal(id, EnOceanID.Parse(id.ToString()));
            // Parse accepts surrounding spaces, a 0x prefix, lowercase and fewer than eight
            // digits.
            Assert.Equal(id, EnOceanID.Parse(" 0x180a3f2 "));
            // Empty text, a bare prefix, nine digits, a non-hex letter and null each throw
            // FormatException.
            foreach (var text in new[] { "", "0x", "123456789", "12G4", null })
                Assert.Throws<FormatException>(() => EnOceanID.Parse(text));
        }

        [Fact]
        public void EepIsWrittenAsHexTripleAndComparedByValue()
        {
            // Each byte is written as two uppercase hex digits, joined by hyphens.
            Assert.Equal("A5-02-05", new Eep(0xA5, 0x02, 0x05).ToString());
            Assert.True(new Eep(0xF6, 2, 1).Equals(new Eep(0xF6, 2, 1)));
            Assert.False(new Eep(0, 0, 1).Equals(new RxChannel().Eep));
        }

        [Fact]
        public void ConvUtilsPrepareTextEnumsAndVersions()
        {
            Assert.Equal("Kuche Cafe", ConvUtils.RemoveDiacritism("Küche Café"));
            ConvUtils.ValidateTextThrow(new string('a', ConvUtils.MaxTextLength));
            // The limit is inclusive: MaxTextLength passes and one more fails. The ü case shows
            // that characters are checked as well as length.
            Assert.Throws<ArgumentException>(() => ConvUtils.ValidateTextThrow(new string('a', ConvUtils.MaxTextLength + 1)));
            Assert.Throws<ArgumentException>(() => ConvUtils.ValidateTextThrow("Küche"));
            Assert.Equal("Off Level1 Level2", string.Join(" ", ConvUtils.GetEnumElementsFromZeroUp<Repeater>()));
            // new Version(3, 1) has no build part, so asking for three parts fills it with 0.
            Assert.Equal("3.1.0", ConvUtils.VersionToStr(new Version(3, 1), 3));
        }

        [Fact]
        public void ValuesFactoryScalesListedProfilesAndPassesOthersRaw()
        {
            var factory = ValuesFactory.CreateInstanceRx();

            // Raw 255 yields 0 °C, the low end of the 0 to 40 range, so the temperature byte is
            // scaled inverted. Unused slots come back with empty text.
            var temperature = factory.CreateValues(new Eep(0xA5, 0x02, 0x05), new ushort[] { 255, 0, 0, 0, 0, 0 });
            var humidity = factory.CreateValues(new Eep(0xA5, 0x04, 0x01), new ushort[] { 125, 250, 1, 0, 0, 0 });
            var rocker = factory.CreateValues(new Eep(0xF6, 0x02, 0x01), new ushort[] { 2, 1, 0, 0, 0, 0 });
            var raw = factory.CreateValues(new Eep(0xA5, 0x38, 0x08), new ushort[] { 1, 2, 3, 4, 5, 6 });

            Assert.Equal(6, temperature.Count);
            Assert.Equal("Temperature Sensor Range 0°C to +40°C", temperature.Label);
            Assert.Equal((0d, "0 °C"), (temperature[0].Number.Value, temperature[0].Text));
            Assert.Equal("", temperature[1].Text);
            // Humidity 125 of 250 is 50 %, and temperature 250 of 250 is 40 °C.
            Assert.Equal(new[] { "50 %", "40 °C", "available" }, humidity.Take(3).Select(v => v.Text));
            Assert.Equal(new[] { "Button BI", "pressed" }, rocker.Take(2).Select(v => v.Text));
            // A5-38-08 is not scaled, so each raw value comes back as its decimal text.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, raw.Select(v => v.Text));
        }

        [Fact]
        public void ChannelListRoundTripsThroughXmlSerializer()
        {
            // The second channel sets only its number and a Manufacturer given as a plain number,
            // which must survive serialization.
            var channels = new List<RxChannel>
            {
                new RxChannel { ChannelNumber = 3, IsAssigned = 1, Label = "Office", SenderID = new EnOceanID(0x0180A3F2),
                    MyID = new EnOceanID(0xFF812301), Eep = new Eep(0xA5, 0x04, 0x01), Manufacturer = Manufacturer.Thermokon, IsSimulation = true },
                new RxChannel { ChannelNumber = 4, Manufacturer = (Manufacturer)0x046 },
            };
            var serializer = new XmlSerializer(typeof(List<RxChannel>));
            var text = new StringWriter();

            serializer.Serialize(text, channels);
            var copy = (List<RxChannel>)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.Equal(2, copy.Count);
            Assert.True(copy[0].ConfigEquals(channels[0]));
            // Checked apart from ConfigEquals, which leaves ChannelNumber out, as the next test
            // shows.
            Assert.Equal(3, copy[0].ChannelNumber);
            // With IsAssigned left at its default, the channel is empty after the round trip even
            // though Manufacturer is set.
            Assert.True(copy[1].IsEmpty);
            Assert.Equal((Manufacturer)0x046, copy[1].Manufacturer);
        }

        [Fact]
        public void ChannelConfigComparesAndCopiesWithoutChannelNumber()
        {
            var channel = new RxChannel { ChannelNumber = 1, IsAssigned = 1, Label = "A" };
            var target = new RxChannel { ChannelNumber = 9 };
            int refreshes = 0;
            target.DataRefreshed += (s, e) => refreshes++;

            // DataRefreshed is held back between BeginUpdate and EndUpdate, and EndUpdate raises
            // it once.
            target.BeginUpdate();
            target.GetConfigFrom(channel);
            Assert.Equal(0, refreshes);
            target.EndUpdate();

            Assert.True(target.ConfigEquals(channel));
            // GetConfigFrom copies the config but the target keeps its own channel number, 9.
            Assert.Equal((9, 1), (target.ChannelNumber, refreshes));
            var clone = target.Clone();
            // The clone holds its own config: changing it leaves target unchanged and does not
            // call the handler counting refreshes.
            clone.GetConfigFrom(new RxChannel());
            Assert.Equal(1, refreshes);
            Assert.False(clone.ConfigEquals(target));
        }

        [Fact]
        public void TranslationsComeFromTheLibraryStrings()
        {
            // The bracketed key is replaced by its translation, and the text around it is kept.
            Assert.Equal("Communication Settings (Modbus RTU Master)", new LStrExtension { Format = "[CommParams] (Modbus RTU Master)" }.ProvideValue(null));
            Assert.Equal("Slave address", new TrExtension { Text = "SlaveAddress" }.ProvideValue(null));
            // An unknown key comes back unchanged.
            Assert.Equal("NoSuchKey", Localize.Translate("Nortaza.Gateway", "NoSuchKey"));
        }
    }
}
