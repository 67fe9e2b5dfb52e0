using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Beldevo.Year_2021_Rep.DataAccess.Data;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model;
using log4net;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataTransService
{
    /// <summary>
    /// Writes the rows read from a code package into the tables of one database, on a
    /// connection of its own that lives until Dispose. Each call writes its list in one
    /// transaction, in multi-row statements. A row whose code (the table's key) the table already
    /// holds, because an earlier batch or package wrote it, is skipped: the first one stays.
    /// </summary>
    public class CodeImportHelper : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CodeImportHelper));

        /// <summary>
        /// Rows a statement; keeps the parameters of a school statement well under the limit.
        /// </summary>
        private const int RowsPerStatement = 500;

        private static readonly string[] RegionColumns = new string[] { "DQDM", "DQMC", "Ver", "UpdateTime", "levelNum" };

        private static readonly string[] ClassColumns = new string[] { "DQDM", "FLDM", "FLMC" };

        private readonly string databaseName;
        private MySqlConnection connection;

        /// <summary>
        /// databaseName "" is the database in use. The year does not change what is written.
        /// </summary>
        public CodeImportHelper(string databaseName, int year)
        {
            this.databaseName = databaseName;
            connection = DataBaseHelper.Manager.Open();
        }

        /// <summary>
        /// The school rows this helper actually wrote (skipped codes not counted).
        /// </summary>
        public int InsertSchoolCount { get; private set; }

        public bool InsertRegionToDatabase(List<ModelRegionInfo> regions, string tableName)
        {
            return Insert(tableName, RegionColumns, regions.Select(r => new object[] { r.DQDM, r.DQMC, r.Ver, r.UpdateTime, r.levelNum }).ToList()) >= 0;
        }

        public bool InsertSchoolToDatabase(List<ModelSchoolInfo> schools, string tableName)
        {
            int count = Insert(tableName, DALCode.SchoolColumns, schools.Select(s => new object[] {
                s.XXDM, s.XXMC, s.XXMCSZM, s.DQDM, s.DQDMAll, s.CXFLDM, s.GXSXDM, s.JGS, s.JGSSYTJ, s.LSGXDM, s.SFZDY,
                s.SYQK, s.Tel, s.Updater, s.UpdateTime, s.Ver, s.XXLBDM, s.XXLBDMSFKXG, s.ZXXLB, s.ZXXXXDM, s.XXJGXZLBM }).ToList());
            if (count < 0)
            {
                return false;
            }
            InsertSchoolCount += count;
            return true;
        }

        public bool InsertClassInfoToDataBase(List<ClassificationInfo> infos, string tableName)
        {
            return Insert(tableName, ClassColumns, infos.Select(c => new object[] { c.DQDM, c.FLDM, c.FLMC }).ToList()) >= 0;
        }

        /// <summary>
        /// The region table keeps each code once (the key CreateFrom copies), and
        /// InsertRegionToDatabase writes only the codes it does not hold yet; so the rows a later
        /// batch repeats are dropped in the database as they are written, and none is left here
        /// to delete.
        /// </summary>
        public void DeleteDuplicateRegion(string tableName)
        {
        }

        public void Dispose()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Writes the rows whose first column (the key) the table does not hold yet, in one
        /// transaction; the number written, or -1 after a database error (logged, rolled back).
        /// </summary>
        private int Insert(string tableName, string[] columns, List<object[]> rows)
        {
            string table = DataBaseHelper.Table(databaseName, tableName);
            int written = 0;
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    for (int start = 0; start < rows.Count; start += RowsPerStatement)
                    {
                        var sql = new StringBuilder();
                        using (var command = new MySqlCommand() { Connection = connection, Transaction = transaction })
                        {
                            for (int r = start; r < Math.Min(start + RowsPerStatement, rows.Count); r++)
                            {
                                sql.Append(r == start ? "SELECT " : " UNION ALL SELECT ");
                                for (int c = 0; c < columns.Length; c++)
                                {
                                    string name = "@p" + r + "_" + c;
                                    sql.Append(c == 0 ? "" : ", ").Append(name);
                                    if (r == start)
                                    {
                                        sql.Append(" AS ").Append(columns[c]);
                                    }
                                    command.Parameters.AddWithValue(name, rows[r][c]);
                                }
                            }
                            command.CommandText = string.Format("INSERT INTO {0} ({1}) SELECT * FROM ({2}) v WHERE NOT EXISTS (SELECT 1 FROM {0} e WHERE e.{3} = v.{3})",
                                table, string.Join(", ", columns), sql, columns[0]);
                            written += command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    return written;
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("写入代码表[{0}]出错", tableName), ex);
                    transaction.Rollback();
                    return -1;
                }
            }
        }
    }
}
