/*
 * Copies objects to and from the clipboard as XML text made by XmlSerializer. Saving serializes by
 * the object's runtime type and loading deserializes by the requested type, so a load succeeds
 * only when the clipboard holds XML of that type; every failure is reported as false, never
 * thrown.
 */
using System;
using System.Windows;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Nortaza.IO
{
    public static class ClipboardXml
    {
        public static bool CanPaste()
        {
            // Only checks that text is present; the text may still fail to deserialize in TryLoad.
            return Clipboard.ContainsText();
        }

        public static bool TrySave(object obj)
        {
            try
            {
                Clipboard.SetText(SerializeToString(obj));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool TryLoad<T>(out T obj)
        {
            try
            {
                string str = Clipboard.GetText();
                // Non-XML text, XML of another type and an empty clipboard all throw here and end
                // in false with default(T).
                obj = (T)DeserializeFromString(str, typeof(T));
            }
            catch (Exception)
            {
                obj = default(T);
                return false;
            }
            return true;
        }

        public static bool TryLoad(out object obj, Type type)
        {
            try
            {
                string str = Clipboard.GetText();
                obj = DeserializeFromString(str, type);
            }
            catch (Exception)
            {
                obj = null;
                return false;
            }
            return true;
        }

        private static string SerializeToString(object obj)
        {
            XmlSerializer xmlser = new XmlSerializer(obj.GetType());
            using (TextWriter sw = new StringWriter())
            {
                xmlser.Serialize(sw, obj);
                return sw.ToString();
            }
        }

        private static object DeserializeFromString(string text, Type type)
        {
            XmlSerializer xmlser = new XmlSerializer(type);
            // DTDs are refused and no resolver is set, so clipboard text can't make the reader
            // fetch external documents.
            XmlReaderSettings xrs = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (TextReader sr = new StringReader(text))
            using (XmlReader xr = XmlReader.Create(sr, xrs))
            {
                return xmlser.Deserialize(xr);
            }
        }
    }
}
