// Stand-in for ADO (ADODB) and its OLE DB providers: Advantage over a folder of DBF tables, Access
// files through ACE and the SQL Server of SMART_WINBOOKS/ConnectString are Windows COM. It holds
// only the members the code calls and runs the code's own SQL on SQLite through Mono.Data.Sqlite;
// "SELECT [DISTINCT] TOP n" becomes "LIMIT n", and LEFT(text, n) is added as a function.
//
// Connection string: "key=value;...", keys case-insensitive; only Data Source is used. A folder (an
// accounting company folder) maps to the SQLite file FolderDatabase inside it, which holds the
// folder's tables; any other value is the path of the SQLite file itself (an Access .mdb, the
// SMART_WINBOOKS database). A missing file is an error, as a failed connection is.
//
// The tables of an accounting company folder are in Company.sql beside this file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ADODB
{
    public enum CursorTypeEnum { adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3 }

    public enum LockTypeEnum { adLockReadOnly = 1, adLockOptimistic = 3 }

    public enum CursorLocationEnum { adUseClient = 3 }

    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }

    public enum SearchDirectionEnum { adSearchForward = 1 }

    public enum CommandTypeEnum { adCmdTable = 2 }

    public class Connection
    {
        public const string FolderDatabase = "tables.sqlite";

        private string connectionString;
        internal SqliteConnection Sqlite;

        public int State
        {
            get { return (int)(Sqlite == null ? ObjectStateEnum.adStateClosed : ObjectStateEnum.adStateOpen); }
        }

        public CursorLocationEnum CursorLocation { get; set; }

        static Connection()
        {
            SqliteFunction.RegisterFunction(typeof(Left));
        }

        /// <summary>
        /// LEFT(text, n): the first n characters of text.
        /// </summary>
        [SqliteFunction(Name = "left", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class Left : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = Convert.ToString(args[0]);
                return args[0] is DBNull ? args[0] : text.Substring(0, Math.Min(Convert.ToInt32(args[1]), text.Length));
            }
        }

        /// <summary>
        /// Without a connection string, opens again the one of the first Open.
        /// </summary>
        public void Open(string ConnectionString = null, string UserID = "", string Password = "", int Options = -1)
        {
            connectionString = ConnectionString ?? connectionString;
            string file = DataFile(connectionString);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Database not found: " + file, file);
            }
            Sqlite = new SqliteConnection("Data Source=" + file);
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Dispose();
            Sqlite = null;
        }

        public void Execute(string CommandText, out object RecordsAffected, int Options = -1)
        {
            using (SqliteCommand cmd = new SqliteCommand(CommandText, Sqlite))
            {
                RecordsAffected = cmd.ExecuteNonQuery();
            }
        }

        private static string DataFile(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    string source = part.Substring(eq + 1).Trim();
                    return Directory.Exists(source) ? Path.Combine(source, FolderDatabase) : source;
                }
            }
            throw new ArgumentException("No Data Source in " + connectionString);
        }
    }

    public class ConnectionClass : Connection
    {
    }

    /// <summary>
    /// A client-side recordset: Open reads the whole result. Opened with an updatable lock on one
    /// table, Update writes the current row back (INSERT for an added row, UPDATE by rowid).
    /// </summary>
    public class Recordset
    {
        private const string RowIdColumn = "adodb_rowid";

        private class Row
        {
            public object[] Values;
            public long? RowId;
            public readonly HashSet<int> Changed = new HashSet<int>();
        }

        private Connection connection;
        private bool ownConnection;
        private string table;
        private List<string> names = new List<string>();
        private List<Row> rows = new List<Row>();
        private int position;

        public int State { get; private set; }

        public CursorLocationEnum CursorLocation { get; set; }

        public bool EOF
        {
            get { return position >= rows.Count; }
        }

        public int RecordCount
        {
            get { return rows.Count; }
        }

        public Fields Fields
        {
            get { return new Fields(this); }
        }

        /// <summary>
        /// Set to null, disconnects the recordset; its rows stay.
        /// </summary>
        public object ActiveConnection
        {
            get { return connection; }
            set
            {
                if (ownConnection && connection != value)
                {
                    connection.Close();
                }
                connection = value as Connection;
                ownConnection = false;
            }
        }

        /// <summary>
        /// ActiveConnection is a Connection or a connection string; with adCmdTable, Source is a table name.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options = -1)
        {
            connection = ActiveConnection as Connection;
            ownConnection = connection == null;
            if (ownConnection)
            {
                connection = new Connection();
                connection.Open((string)ActiveConnection);
            }

            string sql = Options == (int)CommandTypeEnum.adCmdTable ? "select * from " + Source : (string)Source;
            // LEFT is a join keyword to SQLite: quoted, it names the function.
            sql = Regex.Replace(sql, @"\bleft\s*\(", "\"left\"(", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"^\s*select\s+(distinct\s+)?top\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = "select " + top.Groups[1].Value + sql.Substring(top.Length).TrimEnd(' ', ';') + " limit " + top.Groups[2].Value;
            }
            table = null;
            if (LockType != LockTypeEnum.adLockReadOnly)
            {
                table = Regex.Match(sql, @"\bfrom\s+(""[^""]+""|\[[^\]]+\]|[\w-]+)", RegexOptions.IgnoreCase).Groups[1].Value.Trim('"', '[', ']');
                sql = Regex.Replace(sql, @"^\s*select\s", "select rowid as " + RowIdColumn + ", ", RegexOptions.IgnoreCase);
            }

            names.Clear();
            rows.Clear();
            using (SqliteCommand cmd = new SqliteCommand(sql, connection.Sqlite))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                int first = table == null ? 0 : 1;
                for (int i = first; i < reader.FieldCount; i++)
                {
                    names.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    Row row = new Row { Values = new object[names.Count] };
                    for (int i = first; i < reader.FieldCount; i++)
                    {
                        row.Values[i - first] = reader.GetValue(i);
                    }
                    if (table != null)
                    {
                        row.RowId = reader.GetInt64(0);
                    }
                    rows.Add(row);
                }
            }
            position = 0;
            State = (int)ObjectStateEnum.adStateOpen;
        }

        public void Close()
        {
            ActiveConnection = null;
            State = (int)ObjectStateEnum.adStateClosed;
        }

        public void MoveFirst()
        {
            position = 0;
        }

        public void MoveNext()
        {
            position = Math.Min(position + 1, rows.Count);
        }

        /// <summary>
        /// Criteria "Field='value'": from the current row on, the first row whose field has that text,
        /// case-insensitively; EOF when none has.
        /// </summary>
        public void Find(string Criteria, int SkipRecords = 0, SearchDirectionEnum SearchDirection = SearchDirectionEnum.adSearchForward, object Start = null)
        {
            Match criteria = Regex.Match(Criteria, @"^\s*\[?(\w+)\]?\s*=\s*'(.*)'\s*$");
            if (!criteria.Success)
            {
                throw new ArgumentException("Unsupported criteria: " + Criteria);
            }
            int column = IndexOf(criteria.Groups[1].Value);
            string value = criteria.Groups[2].Value.Replace("''", "'");
            for (position += SkipRecords; position < rows.Count; position++)
            {
                if (string.Equals(Convert.ToString(rows[position].Values[column]), value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
        }

        public void AddNew(object FieldList = null, object Values = null)
        {
            rows.Add(new Row { Values = Enumerable.Repeat((object)DBNull.Value, names.Count).ToArray() });
            position = rows.Count - 1;
        }

        public void Update(object Fields = null, object Values = null)
        {
            Row row = rows[position];
            if (row.Changed.Count == 0)
            {
                return;
            }
            if (table == null)
            {
                throw new InvalidOperationException("The recordset is read-only.");
            }
            List<int> changed = row.Changed.OrderBy(i => i).ToList();
            using (SqliteCommand cmd = new SqliteCommand(connection.Sqlite))
            {
                if (row.RowId == null)
                {
                    cmd.CommandText = string.Format("insert into \"{0}\" ({1}) values ({2}); select last_insert_rowid();", table,
                        string.Join(", ", changed.Select(i => "\"" + names[i] + "\"")), string.Join(", ", changed.Select(i => "@p" + i)));
                }
                else
                {
                    cmd.CommandText = string.Format("update \"{0}\" set {1} where rowid = {2}; select {2};", table,
                        string.Join(", ", changed.Select(i => "\"" + names[i] + "\" = @p" + i)), row.RowId);
                }
                foreach (int i in changed)
                {
                    cmd.Parameters.Add(new SqliteParameter("@p" + i, row.Values[i]));
                }
                row.RowId = Convert.ToInt64(cmd.ExecuteScalar());
            }
            row.Changed.Clear();
        }

        internal int IndexOf(string name)
        {
            int index = names.FindIndex(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new IndexOutOfRangeException("Unknown field: " + name);
            }
            return index;
        }

        internal object GetValue(int column)
        {
            return rows[position].Values[column];
        }

        internal void SetValue(int column, object value)
        {
            rows[position].Values[column] = value;
            rows[position].Changed.Add(column);
        }
    }

    public class Fields
    {
        private readonly Recordset recordset;

        internal Fields(Recordset recordset)
        {
            this.recordset = recordset;
        }

        public Field this[string name]
        {
            get { return new Field(recordset, recordset.IndexOf(name)); }
        }
    }

    public class Field
    {
        private readonly Recordset recordset;
        private readonly int column;

        internal Field(Recordset recordset, int column)
        {
            this.recordset = recordset;
            this.column = column;
        }

        /// <summary>
        /// DBNull for SQL NULL. A Field assigned stores that field's value, as COM's default property does.
        /// </summary>
        public object Value
        {
            get { return recordset.GetValue(column); }
            set { recordset.SetValue(column, value is Field ? ((Field)value).Value : value); }
        }
    }
}
