using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Year_2021_Rep.Model;

// PLACEHOLDER: to be written (issue 5)
namespace Beldevo.Year_2021_Rep.DataTransService
{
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
}
