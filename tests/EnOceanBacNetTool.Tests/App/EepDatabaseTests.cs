/*
 * Checks EepDatabase's RORG, FUNC and TYPE lists and how their entries print. It also checks that
 * each listed type, built into an Eep and passed to ValuesFactory, comes back under the same
 * title, and how GetEepImage picks an icon path.
 */
using System.Linq;
using EnOceanBacNetTool.Resources;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Xunit;

namespace EnOceanBacNetTool.Tests.App
{
    /// <summary>EepDatabase on the EEP list that the app ships (Properties.Resources.EEPSelectorData).</summary>
    public class EepDatabaseTests
    {
        [Fact]
        public void ListsTheProfilesThatValuesFactoryInterprets()
        {
            Assert.Equal(new byte[] { 0xF6, 0xD5, 0xA5 }, EepDatabase.GetRorgs().Select(r => r.Number));
            Assert.Equal("0xA5: 4BS Telegram", EepDatabase.GetRorgs().Last().ToString());
            Assert.Equal(new byte[] { 0x02, 0x04, 0x06, 0x07, 0x09, 0x10 }, EepDatabase.GetFuncs(0xA5).Select(f => f.Number));
            // ToString gives the number as two-digit hex, a colon, then the title; 0x05 is the
            // only type listed under A5-02.
            Assert.Equal("0x05: Temperature Sensor Range 0°C to +40°C", EepDatabase.GetTypes(0xA5, 0x02).Single().ToString());

            // Every listed type is a profile that ValuesFactory interprets, under the same title.
            var factory = ValuesFactory.CreateInstanceRx();
            var types = (from r in EepDatabase.GetRorgs()
                         from f in EepDatabase.GetFuncs(r.Number)
                         from t in EepDatabase.GetTypes(r.Number, f.Number)
                         select new { Eep = new Eep(r.Number, f.Number, t.Number), t.Title }).ToList();
            // Eight types across the three RORGs, so any entry added to or removed from the
            // shipped list changes this count.
            Assert.Equal(8, types.Count);
            Assert.All(types, t => Assert.Equal(t.Title, factory.CreateValues(t.Eep, new ushort[6]).Label));
        }

        [Fact]
        public void IconFallsBackFromTypeToFuncToRorg()
        {
            const string icon = "/EnOceanBacNetTool;component/Images/Type/Type{0}.png";

            Assert.Equal(string.Format(icon, 6), EepDatabase.GetEepImage(0xA5, 0x02, 0x05));
            Assert.Equal(string.Format(icon, 3), EepDatabase.GetEepImage(0xD5, 0x00, 0x01));
            Assert.Equal(string.Format(icon, 1), EepDatabase.GetEepImage(0xF6, 0x02, 0x01));
            // An EEP that matches nothing still gives a formatted path, with index -1, rather than
            // null or an empty string.
            Assert.Equal(string.Format(icon, -1), EepDatabase.GetEepImage(0x00, 0x00, 0x00));
        }
    }
}
