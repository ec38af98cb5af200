using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Microsoft.Data.Sqlite;

namespace Autodesk.ProcessPower.DataObjects
{
    /// <summary>
    /// A parts database kept in one SQLite file.
    /// </summary>
    public class PnPDatabase
    {
        private SqliteConnection m_conn;
        private Dictionary<string, PnPTable> m_tables;

        /// <summary>
        /// Opens the file, creating it if it does not exist. Connections are not pooled, so the
        /// file is released as soon as the database is closed.
        /// </summary>
        public PnPDatabase(string fileName)
        {
            SqliteConnectionStringBuilder csb = new SqliteConnectionStringBuilder();
            csb.DataSource = fileName;
            csb.Pooling = false;
            m_conn = new SqliteConnection(csb.ToString());
            m_conn.Open();
        }

        /// <summary>
        /// The tables of the file by name, read again after each change made through Execute.
        /// </summary>
        public Dictionary<string, PnPTable> Tables
        {
            get
            {
                if (m_tables == null)
                {
                    m_tables = new Dictionary<string, PnPTable>(StringComparer.OrdinalIgnoreCase);
                    using (SqliteCommand cmd = new SqliteCommand(
                        "SELECT name FROM sqlite_master WHERE type = 'table'", m_conn))
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            m_tables.Add(reader.GetString(0), new PnPTable(this, reader.GetString(0)));
                    }
                }
                return m_tables;
            }
        }

        internal SqliteConnection Connection
        {
            get { return m_conn; }
        }

        /// <summary>
        /// Returns the SQL literal of a guid as the PartFamilyId column stores it.
        /// </summary>
        public static string ToSQLLiteral(Guid id)
        {
            return "'" + id.ToString("D") + "'";
        }

        /// <summary>
        /// Returns the row of any part, looking up its part type in PnPBase.
        /// </summary>
        public PnPRow GetRow(int pnpId)
        {
            string partType = (string)SelectById("PnPBase", pnpId)["PnPClassName"];
            return SelectById(partType, pnpId);
        }

        private PnPRow SelectById(string table, int pnpId)
        {
            using (PnPSelectFilter filter = Tables[table].PrepareFilter("PnPID=:ID"))
            {
                filter.Parameters["ID"].Value = pnpId;
                return filter.SelectRows()[0];
            }
        }

        /// <summary>
        /// Runs SQL that changes the file, with values bound to :P0, :P1 and so on.
        /// </summary>
        internal void Execute(string sql, params object[] values)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, m_conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue(":P" + i, values[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
            m_tables = null;
        }

        public void Close()
        {
            m_conn.Close();
        }
    }

    public class PnPTable
    {
        private PnPDatabase m_db;
        private string m_name;

        internal PnPTable(PnPDatabase db, string name)
        {
            m_db = db;
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        internal PnPDatabase Database
        {
            get { return m_db; }
        }

        /// <summary>
        /// Prepares a selection of this table's rows. Each :NAME in the filter text gets a parameter.
        /// </summary>
        public PnPSelectFilter PrepareFilter(string where)
        {
            return new PnPSelectFilter(this, where);
        }
    }

    public class PnPSelectFilter : IDisposable
    {
        private PnPTable m_table;
        private SqliteCommand m_command;
        private Dictionary<string, PnPParameter> m_params = new Dictionary<string, PnPParameter>();

        internal PnPSelectFilter(PnPTable table, string where)
        {
            m_table = table;
            m_command = new SqliteCommand(String.Format(
                "SELECT * FROM [{0}] WHERE {1} ORDER BY rowid", table.Name, where), table.Database.Connection);
            foreach (Match m in Regex.Matches(where, @":(\w+)"))
            {
                string name = m.Groups[1].Value;
                if (!m_params.ContainsKey(name))
                    m_params.Add(name, new PnPParameter(m_command.Parameters.Add(new SqliteParameter(":" + name, null))));
            }
        }

        public Dictionary<string, PnPParameter> Parameters
        {
            get { return m_params; }
        }

        /// <summary>
        /// Reads every row the filter finds, in PnPID order, so they stay readable once the filter
        /// is disposed.
        /// </summary>
        internal List<PnPRow> SelectRows()
        {
            List<PnPRow> rows = new List<PnPRow>();
            using (SqliteDataReader reader = m_command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                        values[reader.GetName(i)] = reader.GetValue(i);
                    rows.Add(new PnPRow(m_table, values));
                }
            }
            return rows;
        }

        public void Dispose()
        {
            m_command.Dispose();
        }
    }

    /// <summary>
    /// A parameter of a PnPSelectFilter, passed on to its SQLite command.
    /// </summary>
    public class PnPParameter
    {
        private SqliteParameter m_param;
        private Type m_type;

        internal PnPParameter(SqliteParameter param)
        {
            m_param = param;
        }

        public Type ParamType
        {
            get { return m_type; }
            set
            {
                m_type = value;
                if (value == typeof(string))
                    m_param.SqliteType = SqliteType.Text;
                else if (value == typeof(double) || value == typeof(float))
                    m_param.SqliteType = SqliteType.Real;
                else if (value == typeof(byte[]))
                    m_param.SqliteType = SqliteType.Blob;
                else
                    m_param.SqliteType = SqliteType.Integer;
            }
        }

        public int Length
        {
            get { return m_param.Size; }
            set { m_param.Size = value; }
        }

        public object Value
        {
            get { return m_param.Value; }
            set { m_param.Value = value ?? DBNull.Value; }
        }
    }

    public class PnPRow
    {
        private PnPTable m_table;
        private Dictionary<string, object> m_values;

        internal PnPRow(PnPTable table, Dictionary<string, object> values)
        {
            m_table = table;
            m_values = values;
        }

        internal PnPTable Table
        {
            get { return m_table; }
        }

        public bool IsNull(string column)
        {
            return this[column] is DBNull;
        }

        /// <summary>
        /// Setting a column writes it back to the row in the database.
        /// </summary>
        public object this[string column]
        {
            get { return m_values[column]; }
            set
            {
                m_table.Database.Execute(String.Format("UPDATE [{0}] SET [{1}] = :P0 WHERE PnPID = :P1",
                    m_table.Name, column), value, m_values["PnPID"]);
                m_values[column] = value;
            }
        }
    }

    /// <summary>
    /// A named item of a PnPGenericNamedCollection.
    /// </summary>
    [Serializable]
    public class PnPCollectionItem
    {
        private string m_name;
        [NonSerialized]
        private object m_owner;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The collection this item is in, or null.
        /// </summary>
        [XmlIgnore]
        public object Owner
        {
            get { return m_owner; }
            internal set { m_owner = value; }
        }
    }

    /// <summary>
    /// Items with unique names, kept in the order they were added.
    /// </summary>
    [Serializable]
    public class PnPGenericNamedCollection<T> : IEnumerable<T> where T : PnPCollectionItem
    {
        private List<T> m_items = new List<T>();

        public virtual void Add(T item)
        {
            if (Contains(item.Name))
                throw new ArgumentException("An item named " + item.Name + " is already in the collection.");
            m_items.Add(item);
            item.Owner = this;
        }

        public virtual bool Remove(T item)
        {
            return RemoveItem(item);
        }

        /// <summary>
        /// Removes without going through Remove(T), so an override of one does not run for the other.
        /// </summary>
        public virtual bool Remove(string name)
        {
            return Contains(name) && RemoveItem(this[name]);
        }

        private bool RemoveItem(T item)
        {
            if (!m_items.Remove(item))
                return false;
            item.Owner = null;
            return true;
        }

        public bool Contains(string name)
        {
            return m_items.Exists(delegate (T item) { return item.Name == name; });
        }

        public T this[string name]
        {
            get
            {
                T found = m_items.Find(delegate (T item) { return item.Name == name; });
                if (found == null)
                    throw new KeyNotFoundException("No item named " + name + ".");
                return found;
            }
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public void Clear()
        {
            foreach (T item in m_items)
                item.Owner = null;
            m_items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
