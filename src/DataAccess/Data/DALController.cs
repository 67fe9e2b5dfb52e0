/*
 * Runs database-level and table-level MySQL statements. Identifiers can't be parameters, so names
 * go into the SQL text through DataBaseHelper.Quote or Table. Only the existence check binds a
 * parameter, and it queries information_schema.
 */
using System;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    public class DALController : IDALController
    {
        public bool DatabaseExists(string databaseName)
        {
            object count = DataBaseHelper.ExecuteScalar("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name",
                new MySqlParameter("@name", databaseName));
            // COUNT(*) comes back as a 64-bit integer, so it is converted rather than cast; any
            // count above zero means the schema exists.
            return Convert.ToInt32(count) > 0;
        }

        public void CreateDatabase(string databaseName)
        {
            DataBaseHelper.ExecuteNonQuery(string.Format("CREATE DATABASE {0} CHARACTER SET utf8mb4", DataBaseHelper.Quote(databaseName)));
        }

        public void TruncateDatatable(string databaseName, string tableName)
        {
            DataBaseHelper.ExecuteNonQuery("TRUNCATE TABLE " + DataBaseHelper.Table(databaseName, tableName));
        }

        public void DropDatatable(string databaseName, string tableName)
        {
            DataBaseHelper.ExecuteNonQuery("DROP TABLE IF EXISTS " + DataBaseHelper.Table(databaseName, tableName));
        }

        public void RenameDatatable(string databaseName, string oldName, string newName)
        {
            // RENAME TABLE fails when newName already exists.
            DataBaseHelper.ExecuteNonQuery(string.Format("RENAME TABLE {0} TO {1}",
                DataBaseHelper.Table(databaseName, oldName), DataBaseHelper.Table(databaseName, newName)));
        }
    }
}
