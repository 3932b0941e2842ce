// Stand-in for SQL Server's System.Data.SqlClient (SQL Server can't run here): the calls DAL makes,
// handed on to PostgreSQL through Npgsql, which holds database ms03 in schema dbo.
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlException : Exception
    {
        public SqlException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    internal static class PgServer
    {
        /// <summary>
        /// Maps a SQL Server connection string onto PostgreSQL: Data Source, Initial Catalog,
        /// User ID and Password become host, database, user and password; the search path is dbo.
        /// </summary>
        public static string ConnectionString(string sqlServer)
        {
            var cs = new DbConnectionStringBuilder { ConnectionString = sqlServer };
            return new NpgsqlConnectionStringBuilder
            {
                Host = (string)cs["Data Source"],
                Database = (string)cs["Initial Catalog"],
                Username = (string)cs["User ID"],
                Password = (string)cs["Password"],
                SearchPath = "dbo"
            }.ConnectionString;
        }

        /// <summary>
        /// T-SQL's bracketed names [x] go on as x.
        /// </summary>
        public static string Sql(string tsql)
        {
            return Regex.Replace(tsql, @"\[([^\]]*)\]", "$1");
        }

        /// <summary>
        /// Runs an Npgsql call, every failure coming out as SqlException with the server's message.
        /// </summary>
        public static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (NpgsqlException ex)
            {
                throw new SqlException((ex as PostgresException)?.MessageText ?? ex.Message, ex);
            }
        }
    }

    public class SqlConnection
    {
        internal readonly NpgsqlConnection Pg;

        public SqlConnection(string connectionString)
        {
            Pg = new NpgsqlConnection(PgServer.ConnectionString(connectionString));
        }

        public ConnectionState State { get { return Pg.State; } }

        public void Open()
        {
            PgServer.Run(() => { Pg.Open(); return 0; });
        }

        public void Close()
        {
            Pg.Close();
        }
    }

    public class SqlCommand
    {
        private readonly NpgsqlCommand _cmd;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            _cmd = new NpgsqlCommand(PgServer.Sql(cmdText), connection.Pg);
        }

        public CommandType CommandType { get; set; }

        public int ExecuteNonQuery()
        {
            return PgServer.Run(_cmd.ExecuteNonQuery);
        }
    }

    public class SqlDataAdapter
    {
        private readonly string _query;
        private readonly string _connectionString;

        public SqlDataAdapter(string selectCommandText, string selectConnectionString)
        {
            _query = PgServer.Sql(selectCommandText);
            _connectionString = PgServer.ConnectionString(selectConnectionString);
        }

        public int Fill(DataTable dataTable)
        {
            return PgServer.Run(() =>
            {
                using (var cnn = new NpgsqlConnection(_connectionString))
                {
                    return new NpgsqlDataAdapter(_query, cnn).Fill(dataTable);
                }
            });
        }
    }
}
