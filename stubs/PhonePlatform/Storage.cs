// Stand-in for the phone's isolated storage settings and LINQ to SQL. The isolated storage is the folder
// ISOSTORE_DIR (else "isostore" beside the program); the database is a SQLite file there, through
// Microsoft.Data.Sqlite. Only what the app calls: tables of [Column] properties with one primary key.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace System.IO.IsolatedStorage
{
    // A dictionary of lists of strings, numbers and strings, saved as JSON.
    public sealed class IsolatedStorageSettings
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();
        private static string file { get { return Path.Combine(folder(), "ApplicationSettings.json"); } }

        internal static string folder()
        {
            string dir = Environment.GetEnvironmentVariable("ISOSTORE_DIR");
            dir = string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "isostore") : dir;
            Directory.CreateDirectory(dir);
            return dir;
        }

        private IsolatedStorageSettings()
        {
            if (!File.Exists(file)) return;
            foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
            {
                // Numbers come back as double and arrays as List<string> here, whatever type was
                // saved, whereas the platform's settings return each value as the type it was
                // saved with.
                values[p.Name] = p.Value.ValueKind switch
                {
                    JsonValueKind.Array => p.Value.EnumerateArray().Select(e => e.GetString()).ToList(),
                    JsonValueKind.Number => p.Value.GetDouble(),
                    _ => p.Value.GetString(),
                };
            }
        }

        public bool Contains(string key) { return values.ContainsKey(key); }
        public void Add(string key, object value) { values.Add(key, value); }
        public void Save() { File.WriteAllText(file, JsonSerializer.Serialize(values)); }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }
    }
}

namespace System.Data.Linq.Mapping
{
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
    }
}

namespace System.Data.Linq
{
    internal interface ITable
    {
        void create(SqliteConnection connection);
        void submit(SqliteConnection connection);
    }

    public class DataContext : IDisposable
    {
        private readonly string file;
        private readonly List<ITable> tables = new List<ITable>();
        public bool ObjectTrackingEnabled { get; set; } = true;

        // "isostore:/NAME" is a file in the isolated storage; each Table<T> field gets its table.
        public DataContext(string fileOrConnection)
        {
            file = fileOrConnection.StartsWith("isostore:/") ? Path.Combine(IsolatedStorageSettings.folder(), fileOrConnection.Substring(10)) : fileOrConnection;
            foreach (FieldInfo f in GetType().GetFields())
            {
                if (!f.FieldType.IsGenericType || f.FieldType.GetGenericTypeDefinition() != typeof(Table<>)) continue;
                var table = (ITable)Activator.CreateInstance(f.FieldType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
                f.SetValue(this, table);
                tables.Add(table);
            }
        }

        public bool DatabaseExists() { return File.Exists(file); }

        public void CreateDatabase()
        {
            lock (this)
            {
                using SqliteConnection c = open();
                foreach (ITable t in tables) t.create(c);
            }
        }

        // Inserts the new rows and writes back the changed columns of the loaded ones.
        public void SubmitChanges()
        {
            lock (this)
            {
                using SqliteConnection c = open();
                foreach (ITable t in tables) t.submit(c);
            }
        }

        public void Dispose() { }

        internal SqliteConnection open()
        {
            var c = new SqliteConnection("Data Source=" + file);
            c.Open();
            return c;
        }
    }

    public sealed class Table<T> : IQueryable<T>, ITable where T : class
    {
        private static readonly PropertyInfo[] columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
        private static readonly string columnList = string.Join(", ", columns.Select(p => p.Name));
        private static readonly int key = Array.FindIndex(columns, p => p.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey);
        private static readonly string name = typeof(T).GetCustomAttribute<TableAttribute>()?.Name ?? typeof(T).Name;
        private readonly DataContext context;
        private readonly List<T> inserts = new List<T>();
        // the rows loaded so far by key, with their column values when loaded or last saved
        private readonly Dictionary<object, (T row, object[] values)> loaded = new Dictionary<object, (T, object[])>();

        // queries run in memory over the rows, read again each time
        private readonly IQueryable<T> query;

        internal Table(DataContext context)
        {
            this.context = context;
            query = new EnumerableQuery<T>(rows());
        }

        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get { return query.Expression; } }
        public IQueryProvider Provider { get { return query.Provider; } }

        public void InsertOnSubmit(T entity) { inserts.Add(entity); }

        public IEnumerator<T> GetEnumerator() { return read().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private IEnumerable<T> rows()
        {
            foreach (T row in read()) yield return row;
        }

        // Reads the table; a row already loaded comes back as the same object.
        private List<T> read()
        {
            var rows = new List<T>();
            lock (context)
            {
                using SqliteConnection c = context.open();
                using SqliteCommand command = c.CreateCommand();
                command.CommandText = "SELECT " + columnList + " FROM " + name;
                using SqliteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    object[] values = columns.Select((p, i) => reader.IsDBNull(i) ? null : Convert.ChangeType(reader.GetValue(i), p.PropertyType, CultureInfo.InvariantCulture)).ToArray();
                    if (context.ObjectTrackingEnabled && loaded.TryGetValue(values[key], out var known))
                    {
                        rows.Add(known.row);
                        continue;
                    }
                    T row = Activator.CreateInstance<T>();
                    for (int i = 0; i < columns.Length; i++) columns[i].SetValue(row, values[i]);
                    if (context.ObjectTrackingEnabled) loaded[values[key]] = (row, values);
                    rows.Add(row);
                }
            }
            return rows;
        }

        void ITable.create(SqliteConnection c)
        {
            execute(c, "CREATE TABLE " + name + " (" + string.Join(", ", columns.Select((p, i) => p.Name + " " + sqlType(p.PropertyType) + (i == key ? " PRIMARY KEY" : ""))) + ")", null);
        }

        void ITable.submit(SqliteConnection c)
        {
            foreach (T row in inserts)
            {
                object[] values = valuesOf(row);
                execute(c, "INSERT INTO " + name + " (" + columnList + ") VALUES (" + string.Join(", ", columns.Select((p, i) => "@p" + i)) + ")", values);
                if (context.ObjectTrackingEnabled) loaded[values[key]] = (row, values);
            }
            inserts.Clear();
            // With tracking off, the pending inserts above are still written and only updates are
            // skipped; LINQ to SQL treats such a context as read-only and throws on inserts and
            // SubmitChanges.
            if (!context.ObjectTrackingEnabled) return;
            foreach (var (row, old) in loaded.Values.ToList())
            {
                object[] values = valuesOf(row);
                int[] changed = Enumerable.Range(0, columns.Length).Where(i => !Equals(old[i], values[i])).ToArray();
                if (changed.Length == 0) continue;
                // A changed primary key is written with WHERE on the old key, and the row is then
                // re-filed in loaded under its new key; LINQ to SQL instead throws when a member
                // that defines an object's identity has changed.
                execute(c, "UPDATE " + name + " SET " + string.Join(", ", changed.Select(i => columns[i].Name + " = @p" + i)) + " WHERE " + columns[key].Name + " = @key", values, old[key]);
                loaded.Remove(old[key]);
                loaded[values[key]] = (row, values);
            }
        }

        private static object[] valuesOf(T row) { return columns.Select(p => p.GetValue(row)).ToArray(); }

        private static string sqlType(Type t)
        {
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return "REAL";
            return t == typeof(int) || t == typeof(long) || t == typeof(bool) ? "INTEGER" : "TEXT";
        }

        // The values go in as parameters @p0, @p1, … and @key.
        private static void execute(SqliteConnection c, string sql, object[] values, object keyValue = null)
        {
            using SqliteCommand command = c.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < (values?.Length ?? 0); i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            if (keyValue != null) command.Parameters.AddWithValue("@key", keyValue);
            command.ExecuteNonQuery();
        }
    }
}
