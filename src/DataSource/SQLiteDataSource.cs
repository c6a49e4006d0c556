namespace Bravofen.WordPrediction.DataSource
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using Bravofen.WordPrediction.Framework;
    using SQLite.Net;
    using SQLite.Net.Interop;
    using SQLite.Net.Platform.Win32;

    /// <summary>
    /// Trace messages are received and discarded.
    /// </summary>
    internal sealed class SQLiteDebugTraceListener : ITraceListener
    {
        public void Receive(string message)
        {
        }
    }

    /// <summary>
    /// Visitor that can replace values in expression trees.
    /// </summary>
    internal class ChangeExpressionVisitor : ExpressionVisitor
    {
        private readonly Expression _oldValue;
        private readonly Expression _newValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeExpressionVisitor"/> class.
        /// </summary>
        /// <param name="oldValue">The expression to replace.</param>
        /// <param name="newValue">The replacing expression.</param>
        public ChangeExpressionVisitor(Expression oldValue, Expression newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        /// <summary>
        /// If <see cref="Expression"/> matches the expression given in the constructors first argument it will be replaced by the expression given in the constructors second argument.
        /// </summary>
        /// <param name="node">The root node of the expression tree.</param>
        /// <returns>
        /// The modified expression tree or the unmodified input expression if <see cref="Expression"/> did not match.
        /// </returns>
        public override Expression Visit(Expression node)
        {
            // Nodes are compared by reference, so only the exact parameter instance from the
            // original lambda is swapped out.
            return (node == _oldValue) ? _newValue : base.Visit(node);
        }
    }

    /// <summary>
    /// Implements an <see cref="IDataSource{T}"/> using the SQLite relational database system.
    /// </summary>
    /// <typeparam name="T">The type of the entities that can be stored in the database.</typeparam>
    internal class SQLiteDatabase<T> : IDataSource<T> where T : class, IEntity, new()
    {
        /// <summary>
        /// If used as data source name an in memory database will be created.
        /// </summary>
        public const string InMemoryDatasource = ":memory:";

        private SQLiteConnection _dbConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteDatabase{T}"/> class.
        /// </summary>
        /// <param name="dataSource">The path to the database file or <see cref="SQLiteDatabase{T}.InMemoryDatasource"/> to create an in memory database.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="dataSource"/> is <c>null</c>.</exception>
        public SQLiteDatabase(string dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            // The connection stays open for the lifetime of the object. With ":memory:" the data
            // exists only while this connection is open.
            _dbConnection = new SQLiteConnection(new SQLitePlatformWin32(), dataSource);
            // CreateTable creates the table if needed and adds columns that are missing, so an
            // existing file can be opened again.
            _dbConnection.CreateTable<T>();
        }

        /// <summary>
        /// Inserts new entities into a <see cref="SQLiteDatabase{T}"/>.
        /// </summary>
        /// <param name="entities">The entities to insert. If <paramref name="entities"/> is <c>null</c>, contains <c>null</c>
        /// entities or contains already existing entities an exception will be thrown and no entities will be added.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entities"/> is <c>null</c>,
        /// equals <c>null</c> or contains <c>null</c>.</exception>
        /// <exception cref="ArgumentException">One or more entities could not be added to the database.</exception>
        public void Insert(params T[] entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Nulls are rejected before any row is written, so a single null leaves the database
            // unchanged.
            if (entities.Any(x => x == null))
            {
                throw new ArgumentNullException("entity");
            }

            try
            {
                // A transaction is used only for batches. A failure in one batch rolls back all of
                // its rows, and a single row needs no transaction.
                if (_dbConnection.InsertAll(entities, runInTransaction: entities.Length > 1) != entities.Length)
                {
                    throw new ArgumentException("The entities could not be added to the database.");
                }
            }
            catch (SQLiteException se)
            {
                // SQLite failures such as constraint violations are turned into ArgumentException
                // to fit the IDataSource contract. The original exception is not kept as the inner
                // exception.
                throw new ArgumentException(se.Message);
            }
        }

        /// <summary>
        /// Deletes an entity from a <see cref="SQLiteDatabase{T}"/>.
        /// </summary>
        /// <param name="entity">The entity to delete. If <paramref name="entity"/> is <c>null</c> an exception will be thrown and no entity will be removed.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be removed from the database.</exception>
        public void Delete(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            try
            {
                // Delete matches on the primary key. A result of zero means no row had that key.
                if (_dbConnection.Delete(entity) == 0)
                {
                    throw new ArgumentException("The entity could not be removed from the database.");
                }
            }
            catch (SQLiteException se)
            {
                throw new ArgumentException(se.Message);
            }
        }

        /// <summary>
        /// Updates an entity in a <see cref="SQLiteDatabase{T}"/>.
        /// </summary>
        /// <param name="entity">The entity to update.
        /// Use <see cref="IRepository{T}.Get(int)"/> to query any entity contained in the database.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be updated in the database.</exception>
        public void Update(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            try
            {
                if (_dbConnection.Update(entity) == 0)
                {
                    throw new ArgumentException("The entity could not be updated in the database.");
                }
            }
            catch (SQLiteException se)
            {
                throw new ArgumentException(se.Message);
            }
        }

        /// <summary>
        /// Deletes all entities from a <see cref="SQLiteDatabase{T}"/>.
        /// </summary>
        public void ClearAll()
        {
            // Every row of the table is deleted, but the table itself is kept.
            _dbConnection.DeleteAll<T>();
        }

        /// <summary>
        /// Gets an entity from a <see cref="SQLiteDatabase{T}"/>.
        /// </summary>
        /// <param name="id">The id of the entity to query.</param>
        /// <returns>Returns the entity with specified id. If the database does not contain an entity with given id <c>null</c> will be returned.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="id"/> is less than zero.</exception>
        public T Get(int id)
        {
            // Find returns null when the id is not found.
            return _dbConnection.Find<T>(id);
        }

        /// <summary>
        /// Gets an enumeration of entities from a <see cref="SQLiteDatabase{T}"/> that satisfy the condition given by <paramref name="predicate"/>.
        /// </summary>
        /// <param name="predicate">A boolean condition or <c>null</c>. Only entities that satisfy this condition will be returned.
        /// Specify <c>null</c> to query all entities contained in the database.</param>
        /// <param name="maxCount">The maximum number of entities to return. Must be greater than zero. If set to <c>0</c> no limit is applied.</param>
        /// <returns>Returns entities that satisfy the condition specified by <paramref name="predicate"/> or all entities in the database if <paramref name="predicate"/> is <c>null</c>.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount"/> is less than zero.</exception>
        public IEnumerable<T> Get(Expression<Func<T, bool>> predicate = null, int maxCount = 0)
        {
            // The query builds up lazily and is translated to SQL. The predicate must therefore
            // use only expressions the SQLite LINQ provider can translate.
            var entities = _dbConnection.Table<T>();

            if (predicate != null)
            {
                entities = entities.Where(predicate);
            }

            if (maxCount > 0)
            {
                entities = entities.Take(maxCount);
            }

            return entities;
        }

        /// <summary>
        /// Gets an enumeration of entities from a <see cref="SQLiteDatabase{T}"/> that satisfy the condition given by <paramref name="predicate"/>.
        /// </summary>
        /// <typeparam name="TSortKey">The type of the value to sort by.</typeparam>
        /// <param name="predicate">A boolean condition or <c>null</c>. Only entities that satisfy this condition will be returned.
        /// Specify <c>null</c> to query all entities contained in the database.</param>
        /// <param name="orderBy">A function to extract a key to sort the elements by.</param>
        /// <param name="sortOrder">The order to sort elements in. Specify <c>SortOrder.Ascending</c> or <c>SortOrder.Descending</c>.</param>
        /// <param name="maxCount">The maximum number of entities to return. Must be greater than zero. If set to <c>0</c> no limit is applied.</param>
        /// <returns>Returns entities that satisfy the condition specified by <paramref name="predicate"/> or all entities in the database if <paramref name="predicate"/> is <c>null</c>.
        /// The elements are sorted by the value extracted by <paramref name="orderBy"/> in ascending or descending order depending on <paramref name="sortOrder"/>.
        /// </returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount"/> is less than zero.</exception>
        public IEnumerable<T> Get<TSortKey>(Expression<Func<T, bool>> predicate, Expression<Func<T, TSortKey>> orderBy, SortOrder sortOrder, int maxCount = 0)
        {
            var entities = _dbConnection.Table<T>();

            if (predicate != null)
            {
                entities = entities.Where(predicate);
            }

            if (orderBy != null)
            {                
                // With SortOrder.None neither branch runs, so the order is left to the database.
                if (sortOrder == SortOrder.Descending)
                {
                    entities = entities.OrderByDescending(orderBy);
                }
                else if (sortOrder == SortOrder.Ascending)
                {
                    entities = entities.OrderBy(orderBy);
                }
            }

            // Take is applied after the ordering, so the limit keeps the top rows by the sort key.
            if (maxCount > 0)
            {
                entities = entities.Take(maxCount);
            }

            return entities;
        }

        /// <summary>
        /// Writes the <see cref="SQLiteDatabase{T}"/> to a specified file.
        /// </summary>
        /// <param name="path">The path to the file to write.
        /// The file must not exist yet.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="path" /> is <c>null</c> or empty.</exception>
        /// <exception cref="System.IO.IOException">The file already exists or an I/O error occurred.</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The path specified by <paramref name="path" /> is invalid, (for example, it is on an unmapped drive).</exception>
        /// <exception cref="NotSupportedException">Backup is not supported with the used SQLite library.</exception>
        public void CreateBackup(string path)
        {
            // These pre-checks give clear IOException types. SQLite itself would create or
            // overwrite the file.
            System.IO.FileInfo destinationFile = new System.IO.FileInfo(path);
            System.IO.DirectoryInfo destinationDirectory = destinationFile.Directory;

            if (destinationFile.Exists)
            {
                throw new System.IO.IOException("The destination file already exists.");
            }

            if (!destinationDirectory.Exists)
            {
                throw new System.IO.DirectoryNotFoundException(string.Format("Could not find a part of the path '{0}'.", path));
            }

            ISQLitePlatform platform = new SQLitePlatformWin32();
            // The backup calls exist only on the extended API interface, so the platform must
            // implement it.
            ISQLiteApiExt internalApi = platform.SQLiteApi as ISQLiteApiExt;

            if (internalApi == null)
            {
                // the used SQLite library does not support the backup API
                throw new NotSupportedException();
            }

            // open destination database file
            // see http://sqlite.org/c3ref/open.html for OPEN_READWRITE and OPEN_CREATE flags explanation
            IDbHandle destinationDatabaseHandle;

            // manual marshalling of string and addition of null char (workaround for some platforms)
            var marshalledPath = new byte[Encoding.UTF8.GetByteCount(path) + 1];
            Encoding.UTF8.GetBytes(path, 0, path.Length, marshalledPath, 0);
            // ReadWrite together with Create makes a new destination file. The existence check
            // above keeps an existing database from being overwritten.
            var destinationOpenResult = internalApi.Open(marshalledPath, out destinationDatabaseHandle, (int)(SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create), IntPtr.Zero);

            if (destinationOpenResult != Result.OK)
            {
                throw new System.IO.IOException(string.Format("Could not open database file '{0}' ({1}).", path, destinationOpenResult));
            }

            try
            {
                // init backup process
                IDbBackupHandle backupHandle = internalApi.BackupInit(destinationDatabaseHandle, "main", _dbConnection.Handle, "main");

                if (backupHandle == null)
                {
                    throw new System.IO.IOException(string.Format("Could not initiate backup process for '{0}'.", path));
                }

                Result pageCopyResult;

                try
                {
                    // perform
                    do
                    {
                        // copy 5 pages at a time
                        pageCopyResult = internalApi.BackupStep(backupHandle, 5);

                        // sleep if more pages to copy, database busy or locked
                        if (pageCopyResult == Result.OK || pageCopyResult == Result.Busy || pageCopyResult == Result.Locked)
                        {
                            internalApi.Sleep(250);
                        }
                    } while (pageCopyResult == Result.OK || pageCopyResult == Result.Busy || pageCopyResult == Result.Locked);
                }
                finally
                {
                    // Finish always runs to release the handle. Its result reports any error left
                    // from the copy steps, so a failed step surfaces here as an IOException.
                    pageCopyResult = internalApi.BackupFinish(backupHandle);
                    if (pageCopyResult != Result.OK)
                    {
                        throw new System.IO.IOException(string.Format("Could not complete backup process for '{0}' ({1}).", path, pageCopyResult));
                    }
                }
            }
            finally
            {
                // The destination handle is closed even when the backup fails, so the file is not
                // left locked.
                internalApi.Close(destinationDatabaseHandle);
            }
        }
    }
}
