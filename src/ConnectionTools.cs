/*
 * Rewrites SQL Server connection strings before use, either by editing an Entity Framework
 * context's connection in place or by literal text substitution of the data source.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using System.Data.Entity.Infrastructure;
using Serilog;

namespace VELTADEX.UTL
{
    public static class ConnectionTools
    {
        private static readonly ILogger log = Log.ForContext(typeof(ConnectionTools));

        public static void ChangeDatabase(
            this DbContext source,
            string initialCatalog = "",
            string dataSource = "",
            string userId = "",
            string password = "",
            string configConnectionStringName = ""
        )
        {
            try
            {
                if (string.IsNullOrEmpty(configConnectionStringName)) { var name = source.GetType().Name; }
                // Parses the current connection string and overwrites only the parts given as
                // non-empty arguments, so passing dataSource alone keeps the catalog and
                // credentials. Any exception is logged and swallowed, leaving the previous string
                // in place.
                SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(source.Database.Connection.ConnectionString);
                if (!string.IsNullOrEmpty(initialCatalog)) sqlBuilder.InitialCatalog = initialCatalog;
                if (!string.IsNullOrEmpty(dataSource)) sqlBuilder.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userId)) sqlBuilder.UserID = userId;
                if (!string.IsNullOrEmpty(password)) sqlBuilder.Password = password;
                source.Database.Connection.ConnectionString = sqlBuilder.ConnectionString;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to change database");
            }
        }

        public static string SetConfiguredDataSource(string originalConnectionString, string dataSource)
        {
            // This is an exact text replace: only the literal "Data Source=.;" changes, so any
            // other spelling passes through unchanged, and a null input returns null.
            return originalConnectionString?.Replace("Data Source=.;", $"Data Source={dataSource};");
        }
    }
}
