using System.Collections.Generic;
using System.Data;
using Beldevo.Model;

namespace Beldevo.Year_2021_Rep.DataAccess.Code
{
    /// <summary>
    /// The appvar settings of a database, and the tables the code import compares and marks.
    /// A database name "" is the database in use (SqlHelper.DBDataName).
    /// </summary>
    public interface IDALCode
    {
        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        ModelAPPVar GetAppVar(string keyName, string databaseName);

        void AppVarAddOrUpdate(ModelAPPVar variable, IDbTransaction transaction, string databaseName);

        /// <summary>
        /// An empty table newTable with the structure of sourceTable.
        /// </summary>
        void CreateFrom(string newTable, string databaseName, string sourceTable, string sourceDatabase);

        /// <summary>
        /// Adds the virtual statistics regions (99A, 99B and, for a province, 99C) of each
        /// nine-character region under dqdm that ends in 000.
        /// </summary>
        void CreateRegionFeiTongJi(string dqdm, string databaseName, string regionTable);

        /// <summary>
        /// Deletes the regions under which no school lies.
        /// </summary>
        void DeleteRegionHasAny(string databaseName, string schoolTable, string regionTable);

        /// <summary>
        /// Fills compareTable with the rows of originalTable missing from importTable.
        /// </summary>
        void CreateRegionOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName);

        void CreateSchoolOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName);

        /// <summary>
        /// Fills compareTable with the imported schools that are new or differ from the live
        /// ones: the live values as o_* and the imported as i_* columns.
        /// </summary>
        void CreateSchoolDifferent(string compareTable, string originalTable, string importTable, string databaseName);

        /// <summary>
        /// Fills zxxTable with each center school's XXDM and the comma-joined ChildXXDM list of
        /// its schools.
        /// </summary>
        void CreateSchoolZXX(string databaseName, string schoolTable, string zxxTable);

        DataTable GetCodeChangedDeleted(string databaseName, string compareTable);

        DataTable GetCodeChangedDifferent(string databaseName, string compareTable);

        DataTable GetCodeChangedNew(string databaseName, string compareTable);

        /// <summary>
        /// Changed (not new) schools under dqdm ("" for all).
        /// </summary>
        int CountSchooldifferent(string databaseName, string compareTable, string dqdm);

        /// <summary>
        /// One page of the changed schools under dqdm.
        /// </summary>
        DataTable GetCodeUpdateCompareDifferent(string databaseName, string compareTable, string dqdm, int start, int limit);

        DataTable GetCodeUpdateSchoolZXX(string databaseName, string zxxTable, string dqdm);

        /// <summary>
        /// Marks the report data of the regions in compareTable as deleted.
        /// </summary>
        void DeleteRegionData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable);

        /// <summary>
        /// Marks the report data of the schools in compareTable as deleted.
        /// </summary>
        void DeleteSchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable);

        /// <summary>
        /// The SQL that marks the report data of one school as deleted.
        /// </summary>
        List<string> DeleteSchoolData_DataState_VaildTip(string xxdm, string targetDatabaseName);

        /// <summary>
        /// The SQL that gives the report data of one school its new codes and marks it changed.
        /// </summary>
        List<string> UpdateSchoolData_DataState_VaildTip(string xxdm, string dqdmAll, short lsgxdm, short xxlbdm, short cxfldm, string targetDatabaseName);

        /// <summary>
        /// Marks the report data of the schools that importTable merges into a center school.
        /// </summary>
        void DeleteZXXLB2SchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string importTable);

        /// <summary>
        /// SQL Server only: the procedure schooldifferent_proc.
        /// </summary>
        void Createschooldifferent_proc(string databaseName);
    }
}
