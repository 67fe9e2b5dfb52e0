/*
 * Reads and writes the account tables of the main database with parameterized MySQL statements.
 * AccountDAL adds an account and returns its generated AccountID, or loads one account by ID.
 * AccountdbsDAL lists the year databases of one year in one Selected state, and adds or updates a
 * year-database row.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Beldevo.Year_2021_Rep.Common.Utility;
using Beldevo.Year_2021_Rep.DataAccess.Account;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model.Account;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    /// <summary>
    /// Table accountinfo of the main database.
    /// </summary>
    public class AccountDAL : IAccountDAL
    {
        public int Insert(ModelAccountInfo account)
        {
            // The SELECT runs in the same batch as the INSERT, so LAST_INSERT_ID() gives the ID
            // that this insert generated on this connection.
            string sql = string.Format("INSERT INTO {0} (DQDM, DWDM, DWMC, Type) VALUES (@DQDM, @DWDM, @DWMC, @Type); SELECT LAST_INSERT_ID();",
                DataBaseHelper.Table(Configuration.SqlHelper.DBMainName, "accountinfo"));
            // LAST_INSERT_ID() comes back as an unsigned 64-bit value, so it is converted with
            // Convert.ToInt32; a direct cast to int would fail.
            return Convert.ToInt32(DataBaseHelper.ExecuteScalar(sql,
                new MySqlParameter("@DQDM", account.DQDM),
                new MySqlParameter("@DWDM", account.DWDM),
                new MySqlParameter("@DWMC", account.DWMC),
                new MySqlParameter("@Type", account.Type)));
        }

        public ModelAccountInfo Select(int accountID)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable(
                string.Format("SELECT AccountID, DQDM, DWDM, DWMC, Type FROM {0} WHERE AccountID = @AccountID",
                    DataBaseHelper.Table(Configuration.SqlHelper.DBMainName, "accountinfo")),
                new MySqlParameter("@AccountID", accountID));
            if (table.Rows.Count == 0)
            {
                return null;
            }
            // Only the first row is used. Get<T> turns NULL columns into defaults, e.g. a NULL
            // DWMC becomes null and a NULL Type becomes 0.
            DataRow row = table.Rows[0];
            return new ModelAccountInfo()
            {
                AccountID = row.Get<int>("AccountID"),
                DQDM = row.Get<string>("DQDM"),
                DWDM = row.Get<string>("DWDM"),
                DWMC = row.Get<string>("DWMC"),
                Type = row.Get<int>("Type")
            };
        }
    }

    /// <summary>
    /// Table accountinfodbs of the main database: the year databases of the accounts.
    /// </summary>
    public class AccountdbsDAL : IAccountdbsDAL
    {
        /// <summary>
        /// Built from DBMainName on each access, so a change to that setting applies to later
        /// calls.
        /// </summary>
        private static string TableName
        {
            get { return DataBaseHelper.Table(Configuration.SqlHelper.DBMainName, "accountinfodbs"); }
        }

        public ObservableCollection<ModelAccountInfodbs> Select(int year, int selected)
        {
            // Rows come back ordered by AccountID. An empty result gives an empty collection,
            // never null.
            DataTable table = DataBaseHelper.ExecuteDataTable(
                string.Format("SELECT AccountID, Year, Selected, DBName FROM {0} WHERE Year = @Year AND Selected = @Selected ORDER BY AccountID", TableName),
                new MySqlParameter("@Year", year), new MySqlParameter("@Selected", selected));
            var result = new ObservableCollection<ModelAccountInfodbs>();
            foreach (DataRow row in table.Rows)
            {
                result.Add(new ModelAccountInfodbs()
                {
                    AccountID = row.Get<int>("AccountID"),
                    Year = row.Get<int>("Year"),
                    Selected = row.Get<sbyte>("Selected"),
                    DBName = row.Get<string>("DBName")
                });
            }
            return result;
        }

        public void InsertOrUpdate(ModelAccountInfodbs accountdbs)
        {
            // When the row clashes with a unique or primary key already in the table, only
            // Selected and DBName of that row are rewritten; AccountID and Year stay as they were.
            DataBaseHelper.ExecuteNonQuery(
                string.Format("INSERT INTO {0} (AccountID, Year, Selected, DBName) VALUES (@AccountID, @Year, @Selected, @DBName) ON DUPLICATE KEY UPDATE Selected = VALUES(Selected), DBName = VALUES(DBName)", TableName),
                new MySqlParameter("@AccountID", accountdbs.AccountID),
                new MySqlParameter("@Year", accountdbs.Year),
                new MySqlParameter("@Selected", accountdbs.Selected),
                new MySqlParameter("@DBName", accountdbs.DBName));
        }
    }
}
