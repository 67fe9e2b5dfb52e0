/*
 * Turns an XML string into an object of type T with XmlSerializer; malformed XML or a mismatched
 * type throws.
 */
using System.IO;
using System.Xml.Serialization;

namespace Beldevo.Year_2021_Rep.Common.Utility
{
    public static class XmlSerializerHelper
    {
        public static T XmlToObject<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
