using System.Collections.Generic;
using System.Data;
using Beldevo.Model;

namespace Beldevo.Year_2021_Rep.DataAccess.Code
{
    /// <summary>
    /// The appvar settings of a database, and the tables the code import compares and marks.
    /// A database name "" is the database in use (SqlHelper.DBDataName). A region code dqdm
    /// filters by its prefix, the code less its trailing zero groups ("under dqdm", DALRegion.Prefix);
    /// "" and "00" mean all regions.
    /// The marks on the report data (table jtabledata of the target database): DataState 0 is
    /// untouched, 1 changed (the school's codes were rewritten; the data is kept, to be checked),
    /// 2 deleted (its school or region was deleted or made invalid); VaildTip says why.
    /// </summary>
    public interface IDALCode
    {
        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        ModelAPPVar GetAppVar(string keyName, string databaseName);

        void AppVarAddOrUpdate(ModelAPPVar variable, IDbTransaction transaction, string databaseName);

        /// <summary>
        /// An empty table newTable with the structure (columns and keys) of sourceTable
        /// (CREATE TABLE ... LIKE).
        /// </summary>
        void CreateFrom(string newTable, string databaseName, string sourceTable, string sourceDatabase);

        /// <summary>
        /// Adds the virtual statistics regions of each nine-character region under dqdm that
        /// ends in 000: first six characters + "99A" (DQMC + "基补统计数据"), "99B" (+ "非同级统计数据")
        /// and, for a code ending in 0000000, "99C" (+ "J5统计数据"); levelNum 3, Ver 0, the
        /// region's UpdateTime. Codes the table holds already are skipped.
        /// </summary>
        void CreateRegionFeiTongJi(string dqdm, string databaseName, string regionTable);

        /// <summary>
        /// Deletes the regions under which no school lies: a region stays when some school's DQDM
        /// starts with its prefix. The virtual 99A/99B/99C regions are treated alike, so only those
        /// that schools are registered in stay.
        /// </summary>
        void DeleteRegionHasAny(string databaseName, string schoolTable, string regionTable);

        /// <summary>
        /// Fills compareTable (made by CreateFrom from originalTable) with the regions of
        /// originalTable whose DQDM importTable lacks.
        /// </summary>
        void CreateRegionOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName);

        /// <summary>
        /// Fills compareTable (made by CreateFrom from originalTable) with the schools of
        /// originalTable whose XXDM importTable lacks.
        /// </summary>
        void CreateSchoolOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName);

        /// <summary>
        /// Creates compareTable (dropped by the caller beforehand) with the imported schools that
        /// are new or differ in any column from the live ones: every school column as o_&lt;col&gt;
        /// (live; NULL for a new school) and i_&lt;col&gt; (imported); key i_XXDM.
        /// </summary>
        void CreateSchoolDifferent(string compareTable, string originalTable, string importTable, string databaseName);

        /// <summary>
        /// Creates zxxTable (dropped by the caller beforehand): for each school of schoolTable
        /// with a center school (ZXXXXDM not empty) its XXDM, DQDM, ZXXXXDM and ChildXXDM, the
        /// XXDMs of all schools of that center school joined by ',' in code order.
        /// </summary>
        void CreateSchoolZXX(string databaseName, string schoolTable, string zxxTable);

        /// <summary>
        /// The deleted schools (a CreateSchoolOriginalNotHave table) for the dialog: XXDM and the
        /// main school columns.
        /// </summary>
        DataTable GetCodeChangedDeleted(string databaseName, string compareTable);

        /// <summary>
        /// The changed schools of a CreateSchoolDifferent table for the dialog: XXDM and the main
        /// school columns as o_/i_ pairs.
        /// </summary>
        DataTable GetCodeChangedDifferent(string databaseName, string compareTable);

        /// <summary>
        /// The new schools of a CreateSchoolDifferent table for the dialog: XXDM and the main
        /// school columns, imported values under the plain names.
        /// </summary>
        DataTable GetCodeChangedNew(string databaseName, string compareTable);

        /// <summary>
        /// The number of changed (not new) schools of a CreateSchoolDifferent table whose live
        /// DQDM lies under dqdm.
        /// </summary>
        int CountSchooldifferent(string databaseName, string compareTable, string dqdm);

        /// <summary>
        /// One page (all o_/i_ columns) of the schools CountSchooldifferent counts, ordered by
        /// XXDM: limit rows from row start; limit 0 gives none.
        /// </summary>
        DataTable GetCodeUpdateCompareDifferent(string databaseName, string compareTable, string dqdm, int start, int limit);

        /// <summary>
        /// XXDM and ChildXXDM of the rows of a CreateSchoolZXX table under dqdm.
        /// </summary>
        DataTable GetCodeUpdateSchoolZXX(string databaseName, string zxxTable, string dqdm);

        /// <summary>
        /// Marks deleted (2) the report data in targetDatabaseName whose DQDM is a region of
        /// compareTable (CreateRegionOriginalNotHave) under dqdm.
        /// </summary>
        void DeleteRegionData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable);

        /// <summary>
        /// Marks deleted (2) the report data in targetDatabaseName of the schools of compareTable
        /// (CreateSchoolOriginalNotHave) under dqdm.
        /// </summary>
        void DeleteSchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable);

        /// <summary>
        /// The SQL (for DataBaseHelper.ExecuteTransaction) that marks deleted (2) the report data
        /// of one school that a change made invalid.
        /// </summary>
        List<string> DeleteSchoolData_DataState_VaildTip(string xxdm, string targetDatabaseName);

        /// <summary>
        /// The SQL (for DataBaseHelper.ExecuteTransaction) that gives the report data of one
        /// school its new codes (DQDM = dqdmAll, LSGXDM, XXLBDM, CXFLDM) and marks it changed (1).
        /// </summary>
        List<string> UpdateSchoolData_DataState_VaildTip(string xxdm, string dqdmAll, short lsgxdm, short xxlbdm, short cxfldm, string targetDatabaseName);

        /// <summary>
        /// Marks deleted (2) the report data of the schools under dqdm that importTable merges
        /// into a center school (ZXXLB = 2).
        /// </summary>
        void DeleteZXXLB2SchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string importTable);

        /// <summary>
        /// SQL Server only: the procedure schooldifferent_proc. Throws NotSupportedException here.
        /// </summary>
        void Createschooldifferent_proc(string databaseName);
    }
}
