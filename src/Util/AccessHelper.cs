using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Monitor.Util
{
    /// <summary>
    /// Runs SQL on the database of App.config's "Monitor" connection string, through the ADO.NET
    /// provider that its providerName names
    /// </summary>
    class AccessHelper
    {
        static DbCommand Command(string sql, object[] parameters)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Monitor"];
            DbProviderFactory factory = DbProviderFactories.GetFactory(settings.ProviderName);
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (object value in parameters)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// Executes a statement whose ? marks take the given values in order; returns the count of
        /// rows it changed
        /// </summary>
        public static int ExecuteSql(string sql, params object[] parameters)
        {
            using (DbCommand command = Command(sql, parameters))
            using (command.Connection)
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// First value of the query's first row; null when there is no row or the value is null
        /// </summary>
        public static object GetSingle(string sql)
        {
            using (DbCommand command = Command(sql, new object[0]))
            using (command.Connection)
            {
                object result = command.ExecuteScalar();
                return result == DBNull.Value ? null : result;
            }
        }

        /// <summary>
        /// Rows of a query whose ? marks take the given values in order
        /// </summary>
        public static DataTable Query(string sql, params object[] parameters)
        {
            using (DbCommand command = Command(sql, parameters))
            using (command.Connection)
            using (DbDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }
    }
}
