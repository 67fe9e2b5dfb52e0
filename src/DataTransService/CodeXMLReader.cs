using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Year_2021_Rep.Model;

// PLACEHOLDER: to be written (issue 5)
namespace Beldevo.Year_2021_Rep.DataTransService
{
    public static class CodeXMLReader
    {
        public static string path;
        public static List<ModelRegionInfo> ReadRegion(Stream stream) { throw new NotImplementedException(); }
        public static List<ModelSchoolInfo> ReadSchool(Stream stream) { throw new NotImplementedException(); }
        public static List<ClassificationInfo> ReadClassInfo(Stream stream, JTableLibUnity.TypeModel type) { throw new NotImplementedException(); }
    }
}
