using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>Opens the SQLite connections the library works over, so the file-open policy, notably
    /// PRAGMA foreign_keys, stays in one place.</summary>
    internal static class SqliteConnectionSource
    {
        /// <summary>Open a connection on the named file with foreign keys enforced.</summary>
        public static DbConnection Open(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("A library path is required.", "path");
            // The builder escapes the path into a valid connection string, so paths with special
            // characters cannot break the string.
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
            try
            {
                connection.Open();
                using (DbCommand pragma = connection.CreateCommand())
                {
                    pragma.CommandText = "PRAGMA foreign_keys = ON;";
                    pragma.ExecuteNonQuery();
                }
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
