// Stand-in for Dot.StreamObject, the database layer of the Ixlelin framework:
// SQLite through Mono.Data.Sqlite, only what screen UID22008A calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Mono.Data.Sqlite;

namespace Dot.StreamObject
{
    public class StreamException : Exception
    {
        public StreamException(string message, Exception inner) : base(message, inner) { }
    }

    public class StreamContext
    {
        public StreamContext(string dbName)
        {
            DbName = dbName;
            Connection = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), dbName + ".db"));
            Connection.Open();
        }

        public string DbName { get; private set; }
        internal SqliteConnection Connection { get; private set; }
    }

    public class QueryRows
    {
        private readonly StreamContext _Trans;
        private readonly List<object[]> _Rows = new List<object[]>();
        private string[] _Names = new string[0];
        private int _Row;

        public QueryRows(StreamContext trans)
        {
            _Trans = trans;
        }

        public string CommandText { get; set; }

        public void Open()
        {
            _Rows.Clear();
            _Row = 0;
            try
            {
                using (var command = new SqliteCommand(CommandText, _Trans.Connection))
                using (var reader = command.ExecuteReader())
                {
                    _Names = new string[reader.FieldCount];
                    for (int i = 0; i < _Names.Length; i++) _Names[i] = reader.GetName(i);
                    while (reader.Read())
                    {
                        var row = new object[_Names.Length];
                        reader.GetValues(row);
                        _Rows.Add(row);
                    }
                }
            }
            catch (SqliteException e)
            {
                throw new StreamException(e.Message, e);
            }
        }

        public bool EOF { get { return _Row >= _Rows.Count; } }
        public void MoveNext() { _Row++; }
        public void Close() { _Rows.Clear(); }
        public object this[int k] { get { return _Rows[_Row][k]; } }

        public string getValue(string column) { return Convert.ToString(Value(column)); }
        public int getInteger(string column) { object v = Value(column); return v is DBNull ? 0 : Convert.ToInt32(v); }
        public bool getBoolean(string column) { return getInteger(column) != 0; }

        private object Value(string column)
        {
            return _Rows[_Row][Array.FindIndex(_Names, n => string.Equals(n, column, StringComparison.OrdinalIgnoreCase))];
        }

        // The stand-in's own shorthands: a query opened on trans, and a value as an SQL literal.
        internal static QueryRows Run(StreamContext trans, string sql)
        {
            var rows = new QueryRows(trans) { CommandText = sql };
            rows.Open();
            return rows;
        }

        internal static string Quote(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
    }

    public class VContexts
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public VContexts() { }

        // The child elements of an XML text, as keys and values.
        public VContexts(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            foreach (XmlNode node in document.DocumentElement.SelectNodes("*")) _Values[node.Name] = node.InnerText;
        }

        public object this[string key]
        {
            get { object value; return _Values.TryGetValue(key, out value) ? value : null; }
            set { _Values[key] = value; }
        }

        public string getValue(string key) { return Convert.ToString(this[key]); }
        public int getInteger(string key) { return Convert.ToInt32(this[key]); }
    }
}
