// Stand-in for System.Data.SqlServerCe (SQL Server Compact), an embedded engine that does not run here.
// Each call is handed on to SQLite through Mono's Mono.Data.Sqlite; the .sdf file is an SQLite database.
// SQL Server's GETDATE() is given to SQLite as a function. Only the members the forum calls are here.
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
        }

        public SqlCeConnection(string pConnectionString)
        {
            SqliteConnectionStringBuilder csb = new SqliteConnectionStringBuilder();
            csb.DataSource = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = pConnectionString }["Data Source"].ToString();
            Inner = new SqliteConnection(csb.ConnectionString);
        }

        public ConnectionState State { get { return Inner.State; } }
        public void Open() { Inner.Open(); }
        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }
    }

    public class SqlCeParameter
    {
        internal readonly SqliteParameter Inner;

        public SqlCeParameter(string pName, object pValue)
        {
            Inner = new SqliteParameter(pName, pValue ?? DBNull.Value);
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteCommand _command;

        internal SqlCeParameterCollection(SqliteCommand pCommand) { _command = pCommand; }

        public SqlCeParameter Add(SqlCeParameter pParameter)
        {
            _command.Parameters.Add(pParameter.Inner);
            return pParameter;
        }

        public void Clear() { _command.Parameters.Clear(); }
    }

    public class SqlCeCommand : IDisposable
    {
        internal readonly SqliteCommand Inner = new SqliteCommand();
        private SqlCeConnection _connection;

        public SqlCeCommand() { Parameters = new SqlCeParameterCollection(Inner); }

        public SqlCeConnection Connection
        {
            get { return _connection; }
            set { _connection = value; Inner.Connection = value == null ? null : value.Inner; }
        }

        public string CommandText { get { return Inner.CommandText; } set { Inner.CommandText = value; } }
        public CommandType CommandType { get { return Inner.CommandType; } set { Inner.CommandType = value; } }
        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery() { return Inner.ExecuteNonQuery(); }
        public object ExecuteScalar() { return Inner.ExecuteScalar(); }
        public void Dispose() { Inner.Dispose(); }
    }

    public class SqlCeDataAdapter
    {
        public SqlCeCommand SelectCommand { get; set; }

        public int Fill(DataTable pDataTable)
        {
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(SelectCommand.Inner))
                return adapter.Fill(pDataTable);
        }
    }
}
