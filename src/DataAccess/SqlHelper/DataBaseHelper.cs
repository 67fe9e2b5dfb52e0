/*
 * Gives the data-access code one place to run SQL through ConnectionManager. Query, scalar and
 * non-query calls take parameters, while ExecuteTransaction takes finished statement strings and
 * returns false on failure instead of throwing. Every command and connection is disposed before a
 * method returns, so no result keeps a connection open. Quote and Table build identifiers for
 * names that cannot be passed as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.SqlHelper
{
    /// <summary>
    /// Runs SQL on a connection of its own for each call, so several tasks may call at once.
    /// </summary>
    public static class DataBaseHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DataBaseHelper));

        public static ConnectionManager Manager
        {
            get { return ConnectionManager.Instance; }
        }

        public static int ExecuteNonQuery(string sql, params MySqlParameter[] parameters)
        {
            // Open reads ConnectionManager.Database at this moment, so a ChangeDataBase made
            // between calls sends later calls to the new database.
            using (var connection = Manager.Open())
            using (var command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string sql, params MySqlParameter[] parameters)
        {
            using (var connection = Manager.Open())
            using (var command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                return command.ExecuteScalar();
            }
        }

        public static DataTable ExecuteDataTable(string sql, params MySqlParameter[] parameters)
        {
            using (var connection = Manager.Open())
            using (var command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    // Load reads every row before the reader and connection are disposed, so the
                    // returned table stays usable afterwards.
                    table.Load(reader);
                }
                return table;
            }
        }

        /// <summary>
        /// Runs every statement in one transaction; false, after a rollback, when one fails.
        /// </summary>
        public static bool ExecuteTransaction(List<string> sqls)
        {
            using (var connection = Manager.Open())
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    foreach (var sql in sqls)
                    {
                        // Each statement joins the one transaction; the first exception ends the
                        // loop, so the statements after it never run.
                        using (var command = new MySqlCommand(sql, connection, transaction))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error("事务执行失败", ex);
                    // Rollback undoes the statements that already ran; an empty list runs nothing,
                    // commits and returns true.
                    transaction.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// A database or table name quoted for SQL.
        /// </summary>
        public static string Quote(string name)
        {
            // Doubling a backtick keeps it inside the identifier: a`b becomes `a``b`.
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// databaseName.tableName quoted; the database "" is the database in use
        /// (SqlHelper.DBDataName), and with none the connection's own.
        /// </summary>
        public static string Table(string databaseName, string tableName)
        {
            // With databaseName empty the configured data database is used; if that is empty too,
            // the name stays unqualified and the connection's database applies, so ("y2021",
            // "regioninfo") gives `y2021`.`regioninfo`.
            if (string.IsNullOrEmpty(databaseName))
            {
                databaseName = Configuration.SqlHelper.DBDataName;
            }
            return string.IsNullOrEmpty(databaseName) ? Quote(tableName) : Quote(databaseName) + "." + Quote(tableName);
        }
    }
}
