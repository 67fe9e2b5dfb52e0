using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Year_2021_Rep.Model;

// PLACEHOLDER: to be written (issue 5)
namespace Beldevo.Year_2021_Rep.DataTransService
{
    public class CodeInfo { public string Year { get; set; } public int SchoolCount { get; set; } }
    public class ClassificationInfo { public string DQDM { get; set; } }
    public class CodeImportHelper : IDisposable
    {
        public CodeImportHelper(string databaseName, int year) { }
        public int InsertSchoolCount { get; private set; }
        public bool InsertRegionToDatabase(List<ModelRegionInfo> regions, string tableName) { throw new NotImplementedException(); }
        public bool InsertSchoolToDatabase(List<ModelSchoolInfo> schools, string tableName) { throw new NotImplementedException(); }
        public bool InsertClassInfoToDataBase(List<ClassificationInfo> infos, string tableName) { throw new NotImplementedException(); }
        public void DeleteDuplicateRegion(string tableName) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
    public static class CodeXMLReader
    {
        public static string path;
        public static List<ModelRegionInfo> ReadRegion(Stream stream) { throw new NotImplementedException(); }
        public static List<ModelSchoolInfo> ReadSchool(Stream stream) { throw new NotImplementedException(); }
        public static List<ClassificationInfo> ReadClassInfo(Stream stream, JTableLibUnity.TypeModel type) { throw new NotImplementedException(); }
    }
    public static class GemBoxExcelHelper
    {
        public static void ExportToExcel(string fileName, List<DataTable> tables, string[] sheetNames, object options) { throw new NotImplementedException(); }
    }
}
