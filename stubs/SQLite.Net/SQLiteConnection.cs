// Stand-in for the SQLite.Net library (see SQLite.Net.csproj): a connection that maps classes to tables.
namespace SQLite.Net
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using SQLite.Net.Attributes;
    using SQLite.Net.Interop;
    using SQLite.Net.Platform.Win32;
    using SQLitePCL;

    /// <summary>
    /// Receives trace messages.
    /// </summary>
    public interface ITraceListener
    {
        void Receive(string message);
    }

    /// <summary>
    /// Thrown for every error that SQLite reports.
    /// </summary>
    public class SQLiteException : Exception
    {
        internal SQLiteException(sqlite3 db, int result)
            : base(string.Format("{0} ({1})", raw.sqlite3_errmsg(db).utf8_to_string(), (Result)result))
        {
        }
    }

    /// <summary>
    /// An open database whose tables are named after classes and whose columns are their public
    /// read-write properties. One statement runs at a time, so threads may share the connection.
    /// </summary>
    public class SQLiteConnection
    {
        private readonly sqlite3 _db;

        private readonly object _lock = new object();

        public IDbHandle Handle { get; }

        /// <param name="databasePath">The database file, or ":memory:" for a database in memory.</param>
        public SQLiteConnection(ISQLitePlatform sqlitePlatform, string databasePath)
        {
            IDbHandle handle;
            Result result = sqlitePlatform.SQLiteApi.Open(Encoding.UTF8.GetBytes(databasePath + "\0"), out handle, (int)(SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create), IntPtr.Zero);
            _db = ((DbHandle)handle).Db;
            if (result != Result.OK)
            {
                throw new SQLiteException(_db, (int)result);
            }

            Handle = handle;
            // Other connections to the same file may hold a lock for a moment.
            raw.sqlite3_busy_timeout(_db, 30000);
        }

        /// <summary>
        /// Creates the table of <typeparamref name="T"/> and an index per indexed column; an existing table is kept.
        /// </summary>
        public void CreateTable<T>()
        {
            TableMapping table = TableMapping.Get(typeof(T));
            Execute(string.Format("create table if not exists {0} ({1})", table.Name, string.Join(", ", table.Columns.Select(TableMapping.Declare))));
            foreach (PropertyInfo column in table.Columns.Where(x => x.IsDefined(typeof(IndexedAttribute))))
            {
                Execute(string.Format("create index if not exists \"{0}_{1}\" on {2} (\"{1}\")", table.Name.Trim('"'), column.Name, table.Name));
            }
        }

        /// <returns>The number of rows inserted. An auto-increment primary key is set on each object.</returns>
        public int InsertAll(IEnumerable objects, bool runInTransaction = true)
        {
            lock (_lock)
            {
                if (runInTransaction)
                {
                    Execute("begin immediate");
                }

                try
                {
                    int count = 0;
                    foreach (object item in objects)
                    {
                        TableMapping table = TableMapping.Get(item.GetType());
                        PropertyInfo[] columns = table.Columns.Where(x => !table.IsAutoIncrement(x)).ToArray();
                        count += Execute(
                            string.Format("insert into {0} ({1}) values ({2})", table.Name, string.Join(", ", columns.Select(TableMapping.Quote)), string.Join(", ", columns.Select(x => "?"))),
                            columns.Select(x => x.GetValue(item)).ToArray());
                        if (table.IsAutoIncrement(table.PrimaryKey))
                        {
                            table.PrimaryKey.SetValue(item, Convert.ChangeType(raw.sqlite3_last_insert_rowid(_db), table.PrimaryKey.PropertyType));
                        }
                    }

                    if (runInTransaction)
                    {
                        Execute("commit");
                    }

                    return count;
                }
                catch
                {
                    if (runInTransaction)
                    {
                        Execute("rollback");
                    }

                    throw;
                }
            }
        }

        /// <returns>The number of rows deleted, matched by primary key.</returns>
        public int Delete(object objectToDelete)
        {
            TableMapping table = TableMapping.Get(objectToDelete.GetType());
            // A type with no [PrimaryKey] property fails here with NullReferenceException, because
            // Quote gets null; the library throws NotSupportedException for a table without a
            // primary key.
            return Execute(string.Format("delete from {0} where {1} = ?", table.Name, TableMapping.Quote(table.PrimaryKey)), table.PrimaryKey.GetValue(objectToDelete));
        }

        /// <returns>The number of rows updated, matched by primary key.</returns>
        public int Update(object obj)
        {
            TableMapping table = TableMapping.Get(obj.GetType());
            // Without a primary key this also fails with NullReferenceException, where the library
            // throws NotSupportedException.
            PropertyInfo[] columns = table.Columns.Where(x => x != table.PrimaryKey).Append(table.PrimaryKey).ToArray();
            return Execute(
                string.Format("update {0} set {1} where {2} = ?", table.Name, string.Join(", ", columns.SkipLast(1).Select(x => TableMapping.Quote(x) + " = ?")), TableMapping.Quote(table.PrimaryKey)),
                columns.Select(x => x.GetValue(obj)).ToArray());
        }

        /// <returns>The number of rows deleted.</returns>
        public int DeleteAll<T>()
        {
            return Execute("delete from " + TableMapping.Get(typeof(T)).Name);
        }

        /// <returns>The row with the primary key, or <c>null</c>.</returns>
        public T Find<T>(object pk) where T : class, new()
        {
            TableMapping table = TableMapping.Get(typeof(T));
            return Query<T>(string.Format("where {0} = ?", TableMapping.Quote(table.PrimaryKey)), new object[] { pk }).FirstOrDefault();
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(this);
        }

        /// <summary>
        /// Reads the rows of <typeparamref name="T"/>'s table that the SQL after the table name selects.
        /// </summary>
        internal List<T> Query<T>(string tail, IList<object> args)
        {
            TableMapping table = TableMapping.Get(typeof(T));
            List<T> rows = new List<T>();
            Execute(string.Format("select {0} from {1} {2}", string.Join(", ", table.Columns.Select(TableMapping.Quote)), table.Name, tail), args, statement => rows.Add((T)table.Read(statement)));
            return rows;
        }

        private int Execute(string sql, params object[] args)
        {
            return Execute(sql, args, null);
        }

        private int Execute(string sql, IList<object> args, Action<sqlite3_stmt> readRow)
        {
            lock (_lock)
            {
                sqlite3_stmt statement;
                Check(raw.sqlite3_prepare_v2(_db, sql, out statement));
                using (statement)
                {
                    for (int i = 0; i < args.Count; i++)
                    {
                        Check(Bind(statement, i + 1, args[i]));
                    }

                    int result;
                    while ((result = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                    {
                        readRow?.Invoke(statement);
                    }

                    if (result != raw.SQLITE_DONE)
                    {
                        throw new SQLiteException(_db, result);
                    }
                }

                return raw.sqlite3_changes(_db);
            }
        }

        private static int Bind(sqlite3_stmt statement, int index, object value)
        {
            switch (value)
            {
                case null:
                    return raw.sqlite3_bind_null(statement, index);
                case string text:
                    return raw.sqlite3_bind_text(statement, index, text);
                default:
                    // Every other value is bound through Convert.ToInt64, so a double is rounded
                    // to a whole number and a byte array throws InvalidCastException; the library
                    // binds these as double and blob.
                    return raw.sqlite3_bind_int64(statement, index, Convert.ToInt64(value));
            }
        }

        private void Check(int result)
        {
            if (result != raw.SQLITE_OK)
            {
                throw new SQLiteException(_db, result);
            }
        }
    }

    /// <summary>
    /// The table of a class: its name and a column per public read-write property.
    /// </summary>
    internal sealed class TableMapping
    {
        private static readonly ConcurrentDictionary<Type, TableMapping> Mappings = new ConcurrentDictionary<Type, TableMapping>();

        private readonly Type _type;

        public string Name { get; }

        public PropertyInfo[] Columns { get; }

        public PropertyInfo PrimaryKey { get; }

        private TableMapping(Type type)
        {
            _type = type;
            Name = "\"" + type.Name + "\"";
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.CanRead && x.CanWrite).ToArray();
            PrimaryKey = Columns.FirstOrDefault(x => x.IsDefined(typeof(PrimaryKeyAttribute)));
        }

        public static TableMapping Get(Type type)
        {
            return Mappings.GetOrAdd(type, x => new TableMapping(x));
        }

        public static string Quote(PropertyInfo column)
        {
            return "\"" + column.Name + "\"";
        }

        public static string Declare(PropertyInfo column)
        {
            // Every column that is not a string is declared integer, whereas the library declares
            // floating-point properties as float and byte arrays as blob.
            string declaration = Quote(column) + (column.PropertyType == typeof(string) ? " text" : " integer");
            if (column.IsDefined(typeof(PrimaryKeyAttribute)))
            {
                declaration += " primary key";
            }

            if (column.IsDefined(typeof(AutoIncrementAttribute)))
            {
                declaration += " autoincrement";
            }

            return column.IsDefined(typeof(NotNullAttribute)) ? declaration + " not null" : declaration;
        }

        public bool IsAutoIncrement(PropertyInfo column)
        {
            return column != null && column.IsDefined(typeof(AutoIncrementAttribute));
        }

        /// <summary>
        /// Reads the current row, whose columns stand in the order of <see cref="Columns"/>, into a new object.
        /// </summary>
        public object Read(sqlite3_stmt statement)
        {
            object row = Activator.CreateInstance(_type);
            for (int i = 0; i < Columns.Length; i++)
            {
                Type type = Columns[i].PropertyType;
                if (raw.sqlite3_column_type(statement, i) == raw.SQLITE_NULL)
                {
                    Columns[i].SetValue(row, null);
                }
                else if (type == typeof(string))
                {
                    Columns[i].SetValue(row, raw.sqlite3_column_text(statement, i).utf8_to_string());
                }
                else
                {
                    // Non-string columns are read as 64-bit integers and converted, whereas the
                    // library reads floating-point columns as doubles.
                    Columns[i].SetValue(row, Convert.ChangeType(raw.sqlite3_column_int64(statement, i), type));
                }
            }

            return row;
        }
    }
}
