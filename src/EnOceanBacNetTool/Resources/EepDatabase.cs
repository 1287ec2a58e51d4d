/*
 * Answers EEP lookups from an XML resource that is parsed once, in the static constructor. The Get
 * queries walk the SupportedProfilesRx tree by matching two-digit uppercase hex numbers and lazily
 * yield number/title pairs. GetEepImage takes the icon index from the most specific level that has
 * one and turns it into a pack path.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System;

namespace EnOceanBacNetTool.Resources
{
    public class EepDatabase
    {
        /// <summary>
        /// Pack paths point into the tool's own assembly, and the file name is Type{index}.png, so
        /// index 5 gives ".../Images/Type/Type5.png".
        /// </summary>
        private const string eepIconsPath = "/EnOceanBacNetTool;component/Images/Type/";
        private const string eepIconsFileNameFormat = "Type{0}.png";
        /// <summary>
        /// Valid icon indexes run from -1 to 37 inclusive, and "-1" also marks a level that has no
        /// icon of its own.
        /// </summary>
        private const int eepIconsMinIndex = -1;
        private const int eepIconsMaxIndex = 37;
        private const string nullIconIndex = "-1";

        public class NumberTitleItem
        {
            public NumberTitleItem(byte number, string title)
            {
                Number = number;
                Title = title;
            }

            public byte Number { get; set; }


            public string Title { get; set; }


            public override string ToString()
            {
                // Prints two uppercase hex digits, e.g. number 0xA5 with title X gives "0xA5: X".
                return $"0x{Number,0:X2}: {Title}";
            }
        }


        private static readonly XDocument xmlDoc;

        static EepDatabase()
        {
            // Runs once, on first use of the class; if the resource XML is malformed the type
            // initializer fails and every later call throws TypeInitializationException.
            xmlDoc = XDocument.Parse(Properties.Resources.EEPSelectorData);
        }


        public static IEnumerable<NumberTitleItem> GetRorgs()
        {
            // The query is deferred, so the XML is read only when the caller enumerates, and a
            // number that isn't valid hex makes byte.Parse throw at that point.
            return xmlDoc.Element("SupportedProfilesRx").Elements("rorg")
                .Select(nr => new NumberTitleItem(
                    byte.Parse(nr.Element("number").Value, NumberStyles.HexNumber),
                    nr.Element("title").Value)
            );
        }


        public static IEnumerable<NumberTitleItem> GetFuncs(byte rorg)
        {
            return xmlDoc.Element("SupportedProfilesRx").Elements("rorg")
                .Where(nr => nr.Element("number").Value == rorg.ToString("X2"))
                .SelectMany(nr => nr.Elements("func"), (nr, nf) => new NumberTitleItem(
                    byte.Parse(nf.Element("number").Value, NumberStyles.HexNumber),
                    nf.Element("title").Value)
            );
        }


        public static IEnumerable<NumberTitleItem> GetTypes(byte rorg, byte func)
        {
            // Filters by rorg, then by func, with the same string match and flattens to the types
            // below them; an unknown rorg or func gives an empty sequence.
            return xmlDoc.Element("SupportedProfilesRx").Elements("rorg")
                .Where(nr => nr.Element("number").Value == rorg.ToString("X2"))
                .SelectMany(nr => nr.Elements("func"), (nr, nf) => new { nr = nr, nf = nf })
                .Where(d => d.nf.Element("number").Value == func.ToString("X2"))
                .SelectMany(d => d.nf.Elements("type"), (d, nt) => new NumberTitleItem(
                    byte.Parse(nt.Element("number").Value, NumberStyles.HexNumber),
                    nt.Element("title").Value)
            );
        }


        public static string GetEepImage(byte rorg, byte func, byte type)
        {
            // Starts at the no-icon marker, so a rorg that isn't listed ends with the -1 icon.
            string index = nullIconIndex;

            foreach (XElement nr in xmlDoc.Element("SupportedProfilesRx").Elements("rorg"))
            {
                if (nr.Element("number").Value == rorg.ToString("X2"))
                {
                    foreach (XElement nf in nr.Elements("func"))
                    {
                        if (nf.Element("number").Value == func.ToString("X2"))
                        {
                            foreach (XElement nt in nf.Elements("type"))
                            {
                                if (nt.Element("number").Value == type.ToString("X2"))
                                {
                                    // Searches from most to least specific: a type icon wins, a -1
                                    // there breaks out to the func icon, and a -1 there to the
                                    // rorg icon. E.g. type ico -1 and func ico 12 gives
                                    // Type12.png.
                                    index = nt.Element("ico").Value;
                                    if (index != nullIconIndex)
                                    {
                                        return GetEepImagePath(index);
                                    }
                                    else break;
                                }
                            }

                            index = nf.Element("ico").Value;
                            if (index != nullIconIndex)
                            {
                                return GetEepImagePath(index);
                            }
                            else break;
                        }
                    }

                    // Also reached when no func or type matched, so an unknown func still gets the
                    // rorg icon; a -1 here leaves the loop and returns the -1 path.
                    index = nr.Element("ico").Value;
                    if (index != nullIconIndex)
                    {
                        return GetEepImagePath(index);
                    }
                    else break;
                }
            }

            return GetEepImagePath(index);
        }

        private static string GetEepImagePath(string index)
        {
            int number;
            if (!Int32.TryParse(index, out number))
            {
                number = eepIconsMinIndex;
            }

            // Indexes outside -1..37 throw ArgumentException, e.g. "40".
            if (number < eepIconsMinIndex || number > eepIconsMaxIndex)
            {
                throw new ArgumentException($"The image index {index} is out of range.", nameof(index));
            }

            // Uses the index string as written, so "05" would give Type05.png.
            return eepIconsPath + String.Format(eepIconsFileNameFormat, index);
        }


    }
}
