/*
 * Turns the raw words that a gateway keeps for a channel into named, scaled values, chosen by the
 * channel's EEP. CreateInstanceRx builds a table from EEP to a Profile, which holds a title and
 * one converter per field; the Linear and States helpers make these converters. CreateValues looks
 * the EEP up and applies converter i to data[i]. It then pads the list to six entries and wraps it
 * in a ValueSet labelled with the profile title. An EEP without a profile yields up to six raw
 * values named V1 to V6.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    /// <summary>One value of a telegram: its name, its number in its unit, and the text shown.</summary>
    public class Value
    {
        public Value(string name, double? number, string unit, string text)
        {
            Name = name;
            Number = number;
            Unit = unit;
            Text = text;
        }

        public string Name { get; }
        /// <summary>
        /// Null only on the empty entries that CreateValues adds as padding; converted and raw
        /// values always carry a number.
        /// </summary>
        public double? Number { get; }
        public string Unit { get; }
        public string Text { get; }

        public override string ToString() => Text;
    }

    /// <summary>The six values of a channel and the title of its EEP.</summary>
    public class ValueSet : ReadOnlyCollection<Value>
    {
        public ValueSet(string label, IList<Value> values) : base(values)
        {
            Label = label;
        }

        public string Label { get; }
    }

    /// <summary>
    /// Turns the six raw values that the gateway keeps for a channel into values with their
    /// meaning and scaling: the data fields of the channel's EEP in the order of the EEP
    /// specification. An EEP that is not listed gives the raw numbers.
    /// </summary>
    public class ValuesFactory
    {
        /// <summary>
        /// Both the length that known profiles are padded to and the cap on raw values for unknown
        /// EEPs.
        /// </summary>
        private const int ValueCount = 6;

        private sealed class Profile
        {
            public Profile(string title, params Func<ushort, Value>[] fields)
            {
                Title = title;
                Fields = fields;
            }

            public string Title { get; }
            /// <summary>
            /// Field i converts data word i, so the order here must match the order of the raw
            /// words.
            /// </summary>
            public Func<ushort, Value>[] Fields { get; }
        }

        private readonly Dictionary<Eep, Profile> profiles;

        private ValuesFactory(Dictionary<Eep, Profile> profiles)
        {
            this.profiles = profiles;
        }

        /// <summary>The profiles that the gateway receives.</summary>
        public static ValuesFactory CreateInstanceRx()
        {
            // Shared by both rocker actions; the raw value 0 to 3 indexes it.
            var rocker = new[] { "Button AI", "Button A0", "Button BI", "Button B0" };
            return new ValuesFactory(new Dictionary<Eep, Profile>
            {
                [new Eep(0xF6, 0x02, 0x01)] = new Profile("Light and Blind Control - Application Style 1",
                    States("Rocker 1st action", 1, rocker), States("Energy bow", 1, "released", "pressed"),
                    States("Rocker 2nd action", 1, rocker), States("2nd action", 1, "not valid", "valid")),
                [new Eep(0xD5, 0x00, 0x01)] = new Profile("Single Input Contact",
                    States("Contact", 1, "open", "closed")),
                [new Eep(0xA5, 0x02, 0x05)] = new Profile("Temperature Sensor Range 0°C to +40°C",
                    Linear("Temperature", "°C", 255, 0, 0, 40)),
                [new Eep(0xA5, 0x04, 0x01)] = new Profile("Temperature and Humidity Sensor, Range 0°C to +40°C and 0% to 100%",
                    Linear("Humidity", "%", 0, 250, 0, 100), Linear("Temperature", "°C", 0, 250, 0, 40),
                    States("Temperature sensor", 1, "not available", "available")),
                [new Eep(0xA5, 0x06, 0x01)] = new Profile("Light Sensor, Range 300lx to 60.000lx",
                    Linear("Supply voltage", "V", 0, 255, 0, 5.1), Linear("Illumination 2", "lx", 0, 255, 300, 30000),
                    Linear("Illumination 1", "lx", 0, 255, 600, 60000), States("Range select", 1, "Illumination 1", "Illumination 2")),
                [new Eep(0xA5, 0x07, 0x01)] = new Profile("Occupancy with Supply voltage monitor",
                    Linear("Supply voltage", "V", 0, 250, 0, 5), States("PIR status", 128, "off", "on")),
                [new Eep(0xA5, 0x09, 0x04)] = new Profile("CO2 Sensor with Temperature and Humidity",
                    Linear("Humidity", "%", 0, 200, 0, 100), Linear("Concentration", "ppm", 0, 255, 0, 2550),
                    Linear("Temperature", "°C", 0, 255, 0, 51)),
                [new Eep(0xA5, 0x10, 0x03)] = new Profile("Temperature Sensor, Set Point Control",
                    Linear("Set point", "", 0, 255, 0, 255), Linear("Temperature", "°C", 255, 0, 0, 40)),
            });
        }

        public ValueSet CreateValues(Eep eep, ushort[] data)
        {
            // An unknown EEP skips padding, so fewer than six raw words give fewer than six
            // values.
            if (!profiles.TryGetValue(eep, out Profile profile))
                return new ValueSet("Raw values",
                    data.Take(ValueCount).Select((raw, i) => new Value($"V{i + 1}", raw, "", raw.ToString())).ToList());
            // Needs at least as many data words as the profile has fields, or indexing data[i]
            // throws.
            var values = profile.Fields.Select((field, i) => field(data[i])).ToList();
            // Keeps every known profile at six entries, so consumers can rely on positions.
            while (values.Count < ValueCount)
                values.Add(new Value("", null, "", ""));
            return new ValueSet(profile.Title, values);
        }

        /// <summary>Maps rawMin..rawMax linearly onto min..max.</summary>
        private static Func<ushort, Value> Linear(string name, string unit, int rawMin, int rawMax, double min, double max)
        {
            return raw =>
            {
                // A reversed raw range gives a falling scale. For temperature (255..0 onto 0..40),
                // raw 128 gives (128 - 255) * 40 / (0 - 255) = 19.92 after rounding to two places.
                double number = Math.Round(min + (raw - rawMin) * (max - min) / (rawMax - rawMin), 2);
                // Invariant culture keeps a point as the decimal sign. TrimEnd drops the trailing
                // space when the unit is empty, as for Set point.
                return new Value(name, number, unit, $"{number.ToString(CultureInfo.InvariantCulture)} {unit}".TrimEnd());
            };
        }

        /// <summary>Names the state raw / step; a raw value past the last state shows as a number.</summary>
        private static Func<ushort, Value> States(string name, int step, params string[] states)
        {
            // Integer division picks the state. With step 128, raw values 0 to 127 read "off" and
            // 128 to 255 read "on", while raw 300 gives index 2, past the list, and shows "300".
            return raw => new Value(name, raw, "", raw / step < states.Length ? states[raw / step] : raw.ToString());
        }
    }
}
