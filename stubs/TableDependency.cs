// Stand-in for SqlTableDependency (not served here; it needs SQL Server's Service Broker): on
// PostgreSQL, a row trigger sends each change of the table with pg_notify, and a connection of
// the dependency's own listens for it.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Npgsql;
using TableDependency.Delegates;
using TableDependency.Enums;
using TableDependency.EventArgs;

namespace TableDependency.Enums
{
    public enum ChangeType
    {
        None,
        Delete,
        Insert,
        Update
    }
}

namespace TableDependency.EventArgs
{
    public class RecordChangedEventArgs<T> : System.EventArgs where T : class, new()
    {
        public RecordChangedEventArgs(T entity, ChangeType changeType)
        {
            Entity = entity;
            ChangeType = changeType;
        }

        public T Entity { get; }
        public ChangeType ChangeType { get; }
    }

    public class ErrorEventArgs : System.EventArgs
    {
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; }
    }
}

namespace TableDependency.Delegates
{
    public delegate void ChangedEventHandler<T>(object sender, RecordChangedEventArgs<T> e) where T : class, new();
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}

namespace TableDependency.SqlClient
{
    public class SqlTableDependency<T> : IDisposable where T : class, new()
    {
        private readonly string _connectionString;
        private readonly string _tableName;
        private readonly string _trigger;
        private NpgsqlConnection _listener;
        private CancellationTokenSource _stop;
        private Task _watch;

        public event ChangedEventHandler<T> OnChanged;
        public event ErrorEventHandler OnError;

        public SqlTableDependency(string connectionString, string tableName)
        {
            _connectionString = PgServer.ConnectionString(connectionString);
            _tableName = tableName;
            _trigger = tableName + "_tabledependency";
        }

        /// <summary>
        /// Puts on the table a trigger that notifies the channel named after it, and listens there
        /// until Stop. timeOut and watchDogTimeOut tune Service Broker and have no use here.
        /// </summary>
        public void Start(int timeOut = 120, int watchDogTimeOut = 180)
        {
            var received = new Queue<string>();
            _listener = new NpgsqlConnection(_connectionString);
            _listener.Open();
            _listener.Notification += (sender, e) => received.Enqueue(e.Payload);
            Execute(_listener, "LISTEN " + _tableName);
            Execute(_listener, "CREATE OR REPLACE FUNCTION " + _trigger + @"() RETURNS trigger AS $$
BEGIN
    PERFORM pg_notify(TG_TABLE_NAME, json_build_object('op', TG_OP, 'new', NEW, 'old', OLD)::text);
    RETURN NULL;
END $$ LANGUAGE plpgsql");
            Execute(_listener, "CREATE OR REPLACE TRIGGER " + _trigger + " AFTER INSERT OR UPDATE OR DELETE ON " + _tableName +
                " FOR EACH ROW EXECUTE FUNCTION " + _trigger + "()");
            _stop = new CancellationTokenSource();
            _watch = Task.Run(() => Watch(received));
        }

        /// <summary>
        /// Raises OnChanged for each notification; an exception from the connection or from a
        /// handler goes to OnError, and the watch ends there.
        /// </summary>
        private async Task Watch(Queue<string> received)
        {
            try
            {
                while (true)
                {
                    await _listener.WaitAsync(_stop.Token);
                    while (received.Count > 0)
                    {
                        Raise(JObject.Parse(received.Dequeue()));
                    }
                }
            }
            catch (OperationCanceledException) when (_stop.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Maps the row onto T by column name: the new row for Insert and Update, the old one for
        /// Delete. bytea comes in PostgreSQL's hex text, \x followed by the bytes.
        /// </summary>
        private void Raise(JObject change)
        {
            ChangeType changeType = Enum.Parse<ChangeType>((string)change["op"], true);
            JObject row = (JObject)change[changeType == ChangeType.Delete ? "old" : "new"];
            T entity = new T();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                JToken value = row.GetValue(property.Name, StringComparison.OrdinalIgnoreCase);
                if (value == null || value.Type == JTokenType.Null)
                    continue;
                property.SetValue(entity, property.PropertyType == typeof(byte[])
                    ? Convert.FromHexString(((string)value).Substring(2))
                    : value.ToObject(property.PropertyType));
            }
            OnChanged?.Invoke(this, new RecordChangedEventArgs<T>(entity, changeType));
        }

        /// <summary>
        /// Drops the trigger and its function, then ends the listening.
        /// </summary>
        public void Stop()
        {
            if (_watch == null)
                return;
            using (var cnn = new NpgsqlConnection(_connectionString))
            {
                cnn.Open();
                Execute(cnn, "DROP TRIGGER IF EXISTS " + _trigger + " ON " + _tableName);
                Execute(cnn, "DROP FUNCTION IF EXISTS " + _trigger + "()");
            }
            _stop.Cancel();
            // WhenAny never faults: a failed watch has already gone to OnError.
            Task.WhenAny(_watch).Wait();
            _listener.Dispose();
            _watch = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private static void Execute(NpgsqlConnection cnn, string sql)
        {
            using (var cmd = new NpgsqlCommand(sql, cnn))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
