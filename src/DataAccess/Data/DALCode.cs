/*
 * Reads and writes key/value settings in a database's appvar table. GetAppVar returns the first
 * row for a key, or null. AppVarAddOrUpdate upserts one key, either on its own or inside a
 * caller's open MySQL transaction.
 */
using System.Data;
using Beldevo.Model;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    /// <summary>
    /// The appvar part; the code-import part is in DALCode.Import.cs.
    /// </summary>
    public partial class DALCode : IDALCode
    {
        public ModelAPPVar GetAppVar(string keyName, string databaseName)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable(
                string.Format("SELECT KeyName, Value FROM {0} WHERE KeyName = @KeyName", DataBaseHelper.Table(databaseName, "appvar")),
                new MySqlParameter("@KeyName", keyName));
            if (table.Rows.Count == 0)
            {
                return null;
            }
            // KeyName is cast directly, but Value uses as, so a NULL Value becomes null instead of
            // throwing.
            return new ModelAPPVar() { KeyName = (string)table.Rows[0]["KeyName"], Value = table.Rows[0]["Value"] as string };
        }

        /// <summary>
        /// Runs in the transaction when one is given.
        /// </summary>
        public void AppVarAddOrUpdate(ModelAPPVar variable, IDbTransaction transaction, string databaseName)
        {
            string sql = string.Format("INSERT INTO {0} (KeyName, Value) VALUES (@KeyName, @Value) ON DUPLICATE KEY UPDATE Value = VALUES(Value)",
                DataBaseHelper.Table(databaseName, "appvar"));
            var parameters = new[] { new MySqlParameter("@KeyName", variable.KeyName), new MySqlParameter("@Value", variable.Value) };
            if (transaction == null)
            {
                DataBaseHelper.ExecuteNonQuery(sql, parameters);
                return;
            }
            // The transaction must be a MySqlConnector transaction on an open connection. The
            // command joins it, so the upsert commits or rolls back with the caller's other work,
            // and committing is left to the caller.
            using (var command = new MySqlCommand(sql, (MySqlConnection)transaction.Connection, (MySqlTransaction)transaction))
            {
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }
    }
}
