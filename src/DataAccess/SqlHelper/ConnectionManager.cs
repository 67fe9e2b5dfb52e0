using Beldevo.Year_2021_Rep.Model.Enums;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.SqlHelper
{
    /// <summary>
    /// Opens the connections DataBaseHelper runs on: one a call, in the database last chosen,
    /// with MSSQL added to sql_mode so that [name] quoting works.
    /// </summary>
    public class ConnectionManager
    {
        private static readonly ConnectionManager instance = new ConnectionManager();

        public static ConnectionManager Instance
        {
            get { return instance; }
        }

        public DataBaseOptions DataBaseOption { get; set; } = DataBaseOptions.MySql;

        /// <summary>
        /// The database new connections start in; null for none.
        /// </summary>
        public string Database { get; private set; }

        public void ChangeDataBase(string name)
        {
            Database = name;
        }

        public MySqlConnection Open()
        {
            var builder = new MySqlConnectionStringBuilder(Configuration.SqlHelper.ConnectionString);
            builder.AllowUserVariables = true;
            if (!string.IsNullOrEmpty(Database))
            {
                builder.Database = Database;
            }
            var connection = new MySqlConnection(builder.ConnectionString);
            connection.Open();
            using (var command = new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',MSSQL')", connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }
    }
}
