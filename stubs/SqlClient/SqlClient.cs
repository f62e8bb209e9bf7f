// Stand-in for SQL Server and its client (System.Data.SqlClient), which can't be had here: the
// members AutobenchLogger calls, handing the storage on to SQLite (Mono.Data.Sqlite). The
// connection string is "Data Source=<file>"; opening it creates the Autobench tables
// (Autobench.sql) when they are missing. What SQL Server does and SQLite doesn't is done here:
// "Insert <table> values(...)" without INTO, the three procedures the logger executes, and COUNT
// as Int32.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlException : Exception
    {
        internal SqlException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public sealed class SqlParameter
    {
        internal readonly string ParameterName;
        internal readonly object Value;

        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> Items = new List<SqlParameter>();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, value);
            Items.Add(parameter);
            return parameter;
        }

        public void AddRange(SqlParameter[] values)
        {
            Items.AddRange(values);
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    public sealed class SqlConnection
    {
        readonly string connectionString;
        internal SqliteConnection Sqlite;

        public SqlConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Open()
        {
            try
            {
                Sqlite = new SqliteConnection(connectionString);
                Sqlite.Open();
                using (Stream schema = typeof(SqlConnection).Assembly.GetManifestResourceStream("Autobench.sql"))
                using (SqliteCommand create = new SqliteCommand(new StreamReader(schema).ReadToEnd(), Sqlite))
                {
                    create.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new SqlException(e.Message, e);
            }
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Close();
                Sqlite = null;
            }
        }
    }

    public sealed class SqlDataReader
    {
        // Result sets read in full: each a field count and its rows.
        readonly List<KeyValuePair<int, List<object[]>>> sets;
        int set, row = -1;

        internal SqlDataReader(List<KeyValuePair<int, List<object[]>>> sets)
        {
            this.sets = sets;
        }

        public int FieldCount
        {
            get { return set < sets.Count ? sets[set].Key : 0; }
        }

        public bool Read()
        {
            return set < sets.Count && ++row < sets[set].Value.Count;
        }

        public bool NextResult()
        {
            row = -1;
            return ++set < sets.Count;
        }

        internal object Value(int i)
        {
            return sets[set].Value[row][i];
        }

        public short GetInt16(int i)
        {
            return Convert.ToInt16(Value(i));
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(Value(i));
        }

        public string GetString(int i)
        {
            return (string)Value(i);
        }

        public bool IsDBNull(int i)
        {
            return Value(i) is DBNull;
        }

        public void Close()
        {
        }
    }

    public sealed class SqlCommand
    {
        // The procedures AutobenchLogger executes, with their parameters in order.
        static readonly Dictionary<string, string[]> Procedures = new Dictionary<string, string[]>
        {
            { "MCE_DeleteOpenedRequestQueue", new[] { "@ProjectID", "@MachineName" } },
            { "MCE_CreateBaselineRequest", new[] { "@ProjectID", "@BuildNumber", "@MachineName" } },
            { "AB_SetCurrentStatus", new[] { "@MachineName", "@RequestStatusID" } },
        };

        readonly SqlParameterCollection parameters = new SqlParameterCollection();
        int recordsAffected;

        public SqlConnection Connection { get; set; }

        public string CommandText { get; set; }

        public SqlParameterCollection Parameters
        {
            get { return parameters; }
        }

        public SqlDataReader ExecuteReader()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (SqlParameter parameter in parameters.Items)
            {
                values[parameter.ParameterName] = parameter.Value;
            }
            List<KeyValuePair<int, List<object[]>>> sets = new List<KeyValuePair<int, List<object[]>>>();
            recordsAffected = 0;
            try
            {
                Match exec = Regex.Match(CommandText, @"^\s*exec\s+(\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (exec.Success)
                {
                    ExecuteProcedure(exec.Groups[1].Value, exec.Groups[2].Value, values, sets);
                }
                else
                {
                    sets.Add(Run(Regex.Replace(CommandText, @"^\s*insert\s+(?!into\b)", "insert into ", RegexOptions.IgnoreCase), values));
                }
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message, e);
            }
            return new SqlDataReader(sets);
        }

        public int ExecuteNonQuery()
        {
            ExecuteReader();
            return recordsAffected;
        }

        public object ExecuteScalar()
        {
            SqlDataReader reader = ExecuteReader();
            if (!reader.Read() || reader.FieldCount == 0)
            {
                return null;
            }
            // SQLite gives every integer as Int64; SQL Server's COUNT is an int.
            return Regex.IsMatch(CommandText, @"^\s*select\s+count\s*\(", RegexOptions.IgnoreCase) ? reader.GetInt32(0) : reader.Value(0);
        }

        void ExecuteProcedure(string name, string argumentText, Dictionary<string, object> values, List<KeyValuePair<int, List<object[]>>> sets)
        {
            string[] names;
            if (!Procedures.TryGetValue(name, out names))
            {
                throw new SqlException("Could not find stored procedure '" + name + "'.", null);
            }
            // Arguments by position, or as @name=value; a value is a parameter, a number or a 'string'.
            Dictionary<string, object> args = new Dictionary<string, object>();
            string[] argumentList = argumentText.Trim().Length == 0 ? new string[0] : argumentText.Split(',');
            for (int i = 0; i < argumentList.Length; i++)
            {
                Match argument = Regex.Match(argumentList[i], @"^\s*(?:(@\w+)\s*=\s*)?(@\w+|'[^']*'|-?\d+)\s*$");
                if (!argument.Success || (!argument.Groups[1].Success && i >= names.Length))
                {
                    throw new SqlException("Incorrect syntax near '" + argumentList[i].Trim() + "'.", null);
                }
                string value = argument.Groups[2].Value;
                if (value.StartsWith("@") && !values.ContainsKey(value))
                {
                    throw new SqlException("Must declare the scalar variable \"" + value + "\".", null);
                }
                args[argument.Groups[1].Success ? argument.Groups[1].Value : names[i]] =
                    value.StartsWith("@") ? values[value] : value.StartsWith("'") ? (object)value.Trim('\'') : long.Parse(value);
            }

            const string open = "ProjectID = @ProjectID and MachineName = @MachineName and RequestStatusID is null";
            switch (name)
            {
                case "MCE_DeleteOpenedRequestQueue":
                    Run("delete from AB_BaselineResults where RequestQueueID in (select RequestQueueID from AB_RequestQueue where " + open + ")", args);
                    Run("delete from AB_RequestQueue where " + open, args);
                    break;
                case "MCE_CreateBaselineRequest":
                    Run("insert into AB_RequestQueue (ProjectID, BuildNumber, MachineName) values (@ProjectID, @BuildNumber, @MachineName)", args);
                    sets.Add(Run("select ProjectID, BuildNumber from AB_RequestQueue where RequestQueueID = last_insert_rowid()", args));
                    sets.Add(Run("select ProjectID, BuildNumber, RequestQueueID from AB_RequestQueue where RequestQueueID = last_insert_rowid()", args));
                    break;
                case "AB_SetCurrentStatus":
                    Run("update AB_RequestQueue set RequestStatusID = @RequestStatusID where MachineName = @MachineName and RequestStatusID is null", args);
                    break;
            }
        }

        KeyValuePair<int, List<object[]>> Run(string sql, Dictionary<string, object> values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, Connection.Sqlite))
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    recordsAffected += Math.Max(reader.RecordsAffected, 0);
                    return new KeyValuePair<int, List<object[]>>(reader.FieldCount, rows);
                }
            }
        }
    }
}
