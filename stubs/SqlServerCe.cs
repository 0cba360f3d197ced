// Stand-in for System.Data.SqlServerCe (SQL Server Compact), an embedded engine that does not run here.
// Each call is handed on to SQLite through Mono's Mono.Data.Sqlite; the .sdf file is an SQLite database
// (src/_datastore/Syvivik.Discussions.sdf, declared types INT, BIT, DATETIME, NVARCHAR, NTEXT).
// Where SQLite differs from SQL Server Compact in what the forum sees, this file makes it answer as Compact does:
// GETDATE() is given to SQLite as a function; integers come back as Int32 (Compact's INT, IDENTITY, COUNT(*),
// literals and COALESCE(bit, 0) are all int; SQLite hands back Int64 for rowid keys and expressions);
// opening a missing file fails instead of creating an empty one. Only the members the forum calls are here.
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
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); // Compact: datetime, local time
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
            // Only Data Source is taken from the connection string. Other keywords, such as
            // Password, are dropped here, whereas SQL Server Compact applies them when it opens
            // the file.
            csb.DataSource = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = pConnectionString }["Data Source"].ToString();
            csb.FailIfMissing = true;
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

        public ParameterDirection Direction { get { return Inner.Direction; } set { Inner.Direction = value; } }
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
        public object ExecuteScalar() { return Int32Values.Narrow(Inner.ExecuteScalar()); }
        public void Dispose() { Inner.Dispose(); }
    }

    public class SqlCeDataAdapter
    {
        public SqlCeCommand SelectCommand { get; set; }

        public int Fill(DataTable pDataTable)
        {
            DataTable raw = new DataTable();
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(SelectCommand.Inner))
                adapter.Fill(raw);

            // Columns as Compact would type them: Int64 (rowid keys, COUNT, literals, COALESCE) becomes Int32
            // when every value fits, as do untyped expression columns holding only integers.
            foreach (DataColumn column in raw.Columns)
            {
                if (pDataTable.Columns.Contains(column.ColumnName))
                    continue;
                Type type = column.DataType;
                if ((type == typeof(long) || type == typeof(object)) && Int32Values.AllFit(raw, column))
                    type = typeof(int);
                pDataTable.Columns.Add(column.ColumnName, type);
            }

            pDataTable.BeginLoadData();
            foreach (DataRow row in raw.Rows)
            {
                object[] values = new object[pDataTable.Columns.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = raw.Columns.Contains(pDataTable.Columns[i].ColumnName)
                        ? Int32Values.Narrow(row[pDataTable.Columns[i].ColumnName]) : DBNull.Value;
                pDataTable.LoadDataRow(values, true);
            }
            pDataTable.EndLoadData();
            return raw.Rows.Count;
        }
    }

    internal static class Int32Values
    {
        internal static object Narrow(object pValue)
        {
            if (pValue is long && (long)pValue >= int.MinValue && (long)pValue <= int.MaxValue)
                return (int)(long)pValue;
            return pValue;
        }

        internal static bool AllFit(DataTable pTable, DataColumn pColumn)
        {
            bool any = false;
            foreach (DataRow row in pTable.Rows)
            {
                object value = row[pColumn];
                if (value == DBNull.Value)
                    continue;
                if (!(Narrow(value) is int))
                    return false;
                any = true;
            }
            return any || pColumn.DataType == typeof(long);
        }
    }
}
