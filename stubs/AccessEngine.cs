// Stand-in for the Access database engine (Jet/ACE through OleDb), which Mono does not have:
// a small ADO.NET provider, registered in App.config. It keeps the tables in the file that the
// connection string's Data Source names (a DataSet saved as XML) and runs the Schema script when
// that file is new. It executes CREATE TABLE, INSERT INTO t (cols) VALUES (...), and
// SELECT [TOP n] cols [AS alias] FROM t [WHERE ...] [ORDER BY ...], with Access's #date# literals
// and ? parameters; DataTable.Select evaluates the WHERE and ORDER BY text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AccessEngine
{
    public sealed class AccessEngineFactory : DbProviderFactory
    {
        public static readonly AccessEngineFactory Instance = new AccessEngineFactory();

        public override DbConnection CreateConnection() { return new AccessEngineConnection(); }
        public override DbCommand CreateCommand() { return new AccessEngineCommand(); }
        public override DbParameter CreateParameter() { return new AccessEngineParameter(); }
    }

    /// <summary>
    /// The tables of one database file, shared by every connection to it
    /// </summary>
    class Database
    {
        static readonly Dictionary<string, Database> open = new Dictionary<string, Database>();
        static readonly RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Regex create = new Regex(@"^\s*CREATE\s+TABLE\s+(\w+)\s*\((.*)\)\s*$", options);
        static readonly Regex insert = new Regex(@"^\s*INSERT\s+INTO\s+(\w+)\s*\((.*?)\)\s*VALUES\s*\((.*)\)\s*$", options);
        static readonly Regex select = new Regex(@"^\s*SELECT\s+(?:TOP\s+(\d+)\s+)?(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?(?:\s+ORDER\s+BY\s+(.+?))?\s*$", options);

        readonly string file;
        readonly DataSet tables = new DataSet("Database");

        Database(string file, string schema)
        {
            this.file = file;
            if (File.Exists(file))
            {
                tables.ReadXml(file, XmlReadMode.ReadSchema);
                return;
            }
            foreach (string statement in File.ReadAllText(schema).Split(';').Where(s => s.Trim().Length > 0))
                Execute(statement, new object[0]);
        }

        public static Database Open(string file, string schema)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            file = Path.GetFullPath(Path.Combine(baseDir, file));
            lock (open)
            {
                Database db;
                if (!open.TryGetValue(file, out db))
                    open[file] = db = new Database(file, Path.Combine(baseDir, schema ?? ""));
                return db;
            }
        }

        /// <summary>
        /// Runs one statement: a SELECT gives its rows, anything else the count of rows it changed
        /// </summary>
        public DataTable Execute(string sql, IList<object> parameters)
        {
            lock (this)
            {
                Match m;
                if ((m = select.Match(sql)).Success)
                    return Select(m, parameters);
                DataTable changed = new DataTable();
                if ((m = create.Match(sql)).Success)
                {
                    DataTable table = tables.Tables.Add(m.Groups[1].Value);
                    foreach (string column in Split(m.Groups[2].Value))
                    {
                        string[] parts = column.Trim().Split(new[] { ' ', '(' }, StringSplitOptions.RemoveEmptyEntries);
                        table.Columns.Add(parts[0], ColumnType(parts[1].ToUpperInvariant()));
                    }
                }
                else if ((m = insert.Match(sql)).Success)
                {
                    DataTable table = tables.Tables[m.Groups[1].Value];
                    string[] columns = Split(m.Groups[2].Value);
                    string[] values = Split(m.Groups[3].Value);
                    int next = 0;
                    DataRow row = table.NewRow();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        object value = Value(values[i].Trim(), parameters, ref next);
                        DataColumn column = table.Columns[columns[i].Trim()];
                        row[column] = Convert.ChangeType(value, column.DataType, CultureInfo.CurrentCulture);
                    }
                    table.Rows.Add(row);
                    changed.ExtendedProperties["RowsAffected"] = 1;
                }
                else
                    throw new NotSupportedException("Statement not supported: " + sql);
                tables.WriteXml(file, XmlWriteMode.WriteSchema);
                return changed;
            }
        }

        DataTable Select(Match m, IList<object> parameters)
        {
            DataTable table = tables.Tables[m.Groups[3].Value];
            int next = 0;
            string where = Regex.Replace(m.Groups[4].Value, @"'(?:[^']|'')*'|\?", p => p.Value == "?" ? Literal(parameters[next++]) : p.Value);
            DataRow[] rows = table.Select(where, m.Groups[5].Value);
            DataTable result = new DataTable(table.TableName);
            List<DataColumn> sources = new List<DataColumn>();
            foreach (string item in Split(m.Groups[2].Value))
            {
                string[] parts = Regex.Split(item.Trim(), @"\s+AS\s+", RegexOptions.IgnoreCase);
                IEnumerable<DataColumn> columns = parts[0] == "*" ? table.Columns.Cast<DataColumn>() : new[] { table.Columns[parts[0]] };
                foreach (DataColumn column in columns)
                {
                    sources.Add(column);
                    result.Columns.Add(parts.Length > 1 ? parts[1] : column.ColumnName, column.DataType);
                }
            }
            int top = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : rows.Length;
            foreach (DataRow row in rows.Take(top))
                result.Rows.Add(sources.Select(c => row[c]).ToArray());
            return result;
        }

        static Type ColumnType(string jetType)
        {
            if (jetType == "TEXT" || jetType == "MEMO" || jetType == "VARCHAR" || jetType == "CHAR")
                return typeof(string);
            if (jetType == "DATETIME" || jetType == "DATE")
                return typeof(DateTime);
            // Every other type, including Access's integer, currency and yes/no types, becomes
            // double here, whereas Access gives whole numbers, currency and booleans their own
            // types.
            return typeof(double);
        }

        /// <summary>
        /// A value of an INSERT: a '' quoted string (a date in it read in the PC's culture, as Access
        /// does), ? (the next parameter) or a number, with a decimal point in any culture
        /// </summary>
        static object Value(string text, IList<object> parameters, ref int next)
        {
            if (text == "?")
                return parameters[next++];
            if (text.StartsWith("'"))
                return text.Substring(1, text.Length - 2).Replace("''", "'");
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A parameter's value as DataTable.Select reads it
        /// </summary>
        static string Literal(object value)
        {
            if (value is DateTime)
                return "#" + ((DateTime)value).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            if (value is string)
                return "'" + ((string)value).Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits a list at the commas that stand outside quotes
        /// </summary>
        static string[] Split(string list)
        {
            List<string> items = new List<string>();
            StringBuilder item = new StringBuilder();
            bool quoted = false;
            foreach (char c in list)
            {
                if (c == '\'')
                    quoted = !quoted;
                if (c == ',' && !quoted)
                {
                    items.Add(item.ToString());
                    item.Clear();
                }
                else
                    item.Append(c);
            }
            items.Add(item.ToString());
            return items.ToArray();
        }
    }

    public sealed class AccessEngineConnection : DbConnection
    {
        ConnectionState state = ConnectionState.Closed;
        internal Database Tables;

        public override string ConnectionString { get; set; }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return Builder()["Data Source"] as string; } }
        /// <summary>
        /// This stub returns a fixed version string, whereas OleDb reports the provider's own
        /// version.
        /// </summary>
        public override string ServerVersion { get { return "1.0"; } }
        public override ConnectionState State { get { return state; } }

        DbConnectionStringBuilder Builder()
        {
            return new DbConnectionStringBuilder { ConnectionString = ConnectionString };
        }

        public override void Open()
        {
            object schema;
            Builder().TryGetValue("Schema", out schema);
            Tables = AccessEngine.Database.Open(DataSource, schema as string);
            state = ConnectionState.Open;
        }

        public override void Close() { state = ConnectionState.Closed; }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        /// <summary>
        /// Transactions are not supported in this stub, unlike OleDb against Access, where
        /// BeginTransaction works.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
        protected override DbCommand CreateDbCommand() { return new AccessEngineCommand { Connection = this }; }
    }

    public sealed class AccessEngineCommand : DbCommand
    {
        readonly AccessEngineParameterCollection parameters = new AccessEngineParameterCollection();

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout starts at 0 and is never applied here, unlike OleDbCommand, whose default
        /// is 30 seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        DataTable Run()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open");
            return ((AccessEngineConnection)Connection).Tables.Execute(CommandText, parameters.Values());
        }

        public override int ExecuteNonQuery()
        {
            object count = Run().ExtendedProperties["RowsAffected"];
            return count == null ? -1 : (int)count;
        }

        public override object ExecuteScalar()
        {
            DataTable result = Run();
            return result.Rows.Count > 0 && result.Columns.Count > 0 ? result.Rows[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Run().CreateDataReader(); }
        protected override DbParameter CreateDbParameter() { return new AccessEngineParameter(); }
        public override void Cancel() { }
        public override void Prepare() { }
    }

    public sealed class AccessEngineParameter : DbParameter
    {
        /// <summary>
        /// DbType is not inferred from Value as OleDbParameter infers it, and no code here reads
        /// it.
        /// </summary>
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { }
    }

    /// <summary>
    /// Parameters in the order of the ? marks they fill
    /// </summary>
    public sealed class AccessEngineParameterCollection : DbParameterCollection
    {
        readonly List<DbParameter> items = new List<DbParameter>();

        internal IList<object> Values() { return items.Select(p => p.Value).ToList(); }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return items; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
    }
}
