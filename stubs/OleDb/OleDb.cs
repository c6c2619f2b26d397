// Replacement for the Access (ACE OLE DB) provider, which Mono does not have: the System.Data.OleDb
// members that BackgroundControl calls, handing the work on to SQLite through Mono.Data.Sqlite. The
// connection string's Data Source names the SQLite database file; a missing file is an
// OleDbException, as with Access. Compiled into BackgroundControl, where these types win over
// System.Data's (CS0436).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection
    {
        internal readonly SqliteConnection Inner;

        public OleDbConnection(string connectionString)
        {
            string dataSource = "";
            foreach (string part in connectionString.Split(';'))
            {
                string[] pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    dataSource = pair[1].Trim();
            }
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = dataSource;
            builder.FailIfMissing = true;
            Inner = new SqliteConnection(builder.ConnectionString);
        }

        public void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (SqliteException e)
            {
                throw new OleDbException(e.Message);
            }
        }
    }

    public sealed class OleDbCommand
    {
        internal readonly SqliteCommand Inner;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            Inner = new SqliteCommand(commandText, connection.Inner);
            Parameters = new OleDbParameterCollection(Inner.Parameters);
        }

        public OleDbParameterCollection Parameters { get; private set; }
    }

    public sealed class OleDbParameterCollection
    {
        private readonly SqliteParameterCollection inner;

        internal OleDbParameterCollection(SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        /// <summary>OLE DB binds "?" by position, so the name is not handed on.</summary>
        public void AddWithValue(string parameterName, object value)
        {
            inner.Add(new SqliteParameter { Value = value });
        }
    }

    public sealed class OleDbDataAdapter
    {
        internal readonly SqliteDataAdapter Inner;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            Inner = new SqliteDataAdapter(selectCommandText, selectConnection.Inner);
        }

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            Inner = new SqliteDataAdapter(selectCommand.Inner);
        }

        public int Fill(DataSet dataSet)
        {
            return Inner.Fill(dataSet);
        }

        public int Update(DataTable dataTable)
        {
            return Inner.Update(dataTable);
        }
    }

    /// <summary>Attaches to the adapter, which then builds its insert, update and delete commands.</summary>
    public sealed class OleDbCommandBuilder
    {
        private readonly SqliteCommandBuilder inner;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            inner = new SqliteCommandBuilder(adapter.Inner);
        }
    }

    public sealed class OleDbException : DbException
    {
        public OleDbException(string message)
            : base(message)
        {
        }
    }
}
