using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Beldevo.Year_2021_Rep.JTableLibUnity;
using Beldevo.Year_2021_Rep.Model;

namespace Beldevo.Year_2021_Rep.DataTransService
{
    /// <summary>
    /// Reads the XML entries of a code package. Every entry is a root element holding one element
    /// a row; each row carries its fields as attributes named as the model's properties, e.g.
    /// &lt;regioninfo&gt;&lt;row DQDM="110000" DQMC="北京市" Ver="1" UpdateTime="2021-09-01 15:00:00" levelNum="1"/&gt;&lt;/regioninfo&gt;.
    /// An absent attribute leaves the field at its default; numbers and times are read in the
    /// invariant culture.
    /// </summary>
    public static class CodeXMLReader
    {
        /// <summary>
        /// The package entry being read, set by the caller; named in the error of a row that
        /// cannot be read.
        /// </summary>
        public static string path;

        /// <summary>
        /// 读取地区代码
        /// </summary>
        public static List<ModelRegionInfo> ReadRegion(Stream stream)
        {
            return Read<ModelRegionInfo>(stream);
        }

        /// <summary>
        /// 读取学校代码
        /// </summary>
        public static List<ModelSchoolInfo> ReadSchool(Stream stream)
        {
            return Read<ModelSchoolInfo>(stream);
        }

        /// <summary>
        /// 读取分类信息. Region and school classification entries have the same row form
        /// (DQDM holds the region or school code), so the type does not change the reading.
        /// </summary>
        public static List<ClassificationInfo> ReadClassInfo(Stream stream, TypeModel type)
        {
            return Read<ClassificationInfo>(stream);
        }

        /// <summary>
        /// One T a row element, each property set from the row's attribute of the same name.
        /// </summary>
        private static List<T> Read<T>(Stream stream) where T : new()
        {
            PropertyInfo[] properties = typeof(T).GetProperties();
            List<T> result = new List<T>();
            foreach (XElement element in XDocument.Load(stream).Root.Elements())
            {
                T item = new T();
                foreach (PropertyInfo property in properties)
                {
                    XAttribute attribute = element.Attribute(property.Name);
                    if (attribute == null)
                        continue;
                    try
                    {
                        property.SetValue(item, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        throw new FormatException(string.Format("代码文件:{0} 第{1}行 {2}=\"{3}\" 无法读取", path, result.Count + 1, property.Name, attribute.Value), ex);
                    }
                }
                result.Add(item);
            }
            return result;
        }
    }
}
