using System.Collections.Generic;
using System.Xml.Serialization;

namespace Beldevo.Year_2021_Rep.Module.nfsjbgl
{
    public class AssemblyInfo
    {
        [XmlAttribute("Year")]
        public int Year { get; set; }

        [XmlAttribute("StartupTypeName")]
        public string StartupTypeName { get; set; }

        [XmlArray("Assemblies")]
        [XmlArrayItem("Name")]
        public List<string> Assemblies { get; set; }
    }
}
