/*
 * Reads the Configs table from PostgreSQL over a single connection that the context owns. The
 * connection is opened on the first read of Configs and stays open until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Npgsql;

namespace Tai.Data
{
    /// <summary>
    /// The program's PostgreSQL database; the connection string is "TaiDataContext" in App.config.
    /// </summary>
    public class TaiDataContext : IDisposable
    {
        /// <summary>
        /// The connection is created with the context. If App.config has no "TaiDataContext" entry,
        /// the indexer returns null and reading ConnectionString throws here.
        /// </summary>
        private readonly NpgsqlConnection _connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["TaiDataContext"].ConnectionString);

        /// <summary>
        /// The rows of table Configs, read when asked for.
        /// </summary>
        public IQueryable<Config> Configs
        {
            get
            {
                var configs = new List<Config>();
                // Every read of Configs runs the query again. Only the first read opens the
                // connection; later reads find it already open.
                if (_connection.State != System.Data.ConnectionState.Open)
                {
                    _connection.Open();
                }
                // Only Content may be NULL. The other three columns are read with GetString, so a
                // NULL there makes the read throw.
                using (var command = new NpgsqlCommand("SELECT \"Key\", \"Site\", \"Lang\", \"Content\" FROM \"Configs\"", _connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        configs.Add(new Config
                        {
                            Key = reader.GetString(0),
                            Site = reader.GetString(1),
                            Lang = reader.GetString(2),
                            Content = reader.IsDBNull(3) ? null : reader.GetString(3)
                        });
                    }
                }
                // All rows are already in memory, so any LINQ filter on the result runs in memory,
                // not in SQL.
                return configs.AsQueryable();
            }
        }

        public void Dispose()
        {
            // Disposing the connection also closes it if an earlier read of Configs opened it.
            _connection.Dispose();
        }
    }
}
