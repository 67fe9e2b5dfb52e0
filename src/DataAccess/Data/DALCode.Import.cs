using System;
using System.Collections.Generic;
using System.Data;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    // PLACEHOLDER: to be written (issue 5)
    public partial class DALCode
    {
        public void CreateFrom(string newTable, string databaseName, string sourceTable, string sourceDatabase)
        {
            throw new NotImplementedException();
        }

        public void CreateRegionFeiTongJi(string dqdm, string databaseName, string regionTable)
        {
            throw new NotImplementedException();
        }

        public void DeleteRegionHasAny(string databaseName, string schoolTable, string regionTable)
        {
            throw new NotImplementedException();
        }

        public void CreateRegionOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName)
        {
            throw new NotImplementedException();
        }

        public void CreateSchoolOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName)
        {
            throw new NotImplementedException();
        }

        public void CreateSchoolDifferent(string compareTable, string originalTable, string importTable, string databaseName)
        {
            throw new NotImplementedException();
        }

        public void CreateSchoolZXX(string databaseName, string schoolTable, string zxxTable)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCodeChangedDeleted(string databaseName, string compareTable)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCodeChangedDifferent(string databaseName, string compareTable)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCodeChangedNew(string databaseName, string compareTable)
        {
            throw new NotImplementedException();
        }

        public int CountSchooldifferent(string databaseName, string compareTable, string dqdm)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCodeUpdateCompareDifferent(string databaseName, string compareTable, string dqdm, int start, int limit)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCodeUpdateSchoolZXX(string databaseName, string zxxTable, string dqdm)
        {
            throw new NotImplementedException();
        }

        public void DeleteRegionData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable)
        {
            throw new NotImplementedException();
        }

        public void DeleteSchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable)
        {
            throw new NotImplementedException();
        }

        public List<string> DeleteSchoolData_DataState_VaildTip(string xxdm, string targetDatabaseName)
        {
            throw new NotImplementedException();
        }

        public List<string> UpdateSchoolData_DataState_VaildTip(string xxdm, string dqdmAll, short lsgxdm, short xxlbdm, short cxfldm, string targetDatabaseName)
        {
            throw new NotImplementedException();
        }

        public void DeleteZXXLB2SchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string importTable)
        {
            throw new NotImplementedException();
        }

        public void Createschooldifferent_proc(string databaseName)
        {
            throw new NotImplementedException();
        }
    }
}
