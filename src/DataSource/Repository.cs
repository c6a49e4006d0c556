namespace Bravofen.WordPrediction.DataSource
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Bravofen.WordPrediction.Framework;

    /// <summary>
    /// Implements an <see cref="IRepository{T}"/> using an <see cref="IDataSource{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of entities contained in the repository.</typeparam>
    internal class Repository<T> : IRepository<T> where T : IEntity
    {
        private IDataSource<T> _dataSource;

        /// <summary>
        /// Occurs when the <see cref="IRepository{T}"/> is modified, e.g. when entities have been added or removed.
        /// </summary>
        public event EventHandler<RepositoryModifiedEventArgs<T>> RepositoryModified;

        /// <summary>
        /// Invokes the <see cref="RepositoryModified"/> event.
        /// </summary>
        /// <param name="type">The type of the <see cref="IRepository{T}"/> modification.</param>
        /// <param name="entities">The entities that have been modified. If <paramref name="type"/> is <see cref="RepositoryModification.Clear"/>
        /// this parameter has no meaning.</param>
        protected void OnRepositoryModified(RepositoryModification type, params T[] entities)
        {
            // The handler is copied to a local so a subscriber that detaches between the null
            // check and the call cannot cause a null call.
            EventHandler<RepositoryModifiedEventArgs<T>> handler = this.RepositoryModified;

            if (handler != null)
            {
                // Subscribers run synchronously on the calling thread, after the data source has
                // accepted the change. If the data source throws, no event is raised.
                handler(this, new RepositoryModifiedEventArgs<T>(type, entities));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Repository{T}"/> class.
        /// </summary>
        /// <param name="dataSource">The <see cref="IDataSource{T}"/> to use for storing and retrieving entities.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataSource"/> is <c>null</c>.</exception>
        public Repository(IDataSource<T> dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            _dataSource = dataSource;
        }

        /// <summary>
        /// Inserts new entities into the <see cref="IRepository{T}"/>.
        /// </summary>
        /// <param name="entities">The entities to insert. If <paramref name="entities"/> is <c>null</c>, contains <c>null</c>
        /// entities or contains already existing entities an exception will be thrown and no entities will be added.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entities"/> is <c>null</c>,
        /// equals <c>null</c> or contains <c>null</c>.</exception>
        /// <exception cref="ArgumentException">One or more entities could not be added to the <see cref="IRepository{T}"/>.</exception>
        public void Insert(params T[] entities)
        {
            // Validation and the atomicity of the insert are left to the data source. The ids it
            // assigns are visible on the entities when the event fires.
            _dataSource.Insert(entities);
            this.OnRepositoryModified(RepositoryModification.Insertion, entities);
        }

        /// <summary>
        /// Deletes an entity in the <see cref="IRepository{T}"/>.
        /// </summary>
        /// <param name="entity">The entity to delete. If <paramref name="entity"/> is <c>null</c> an exception will be thrown and no entity will be removed.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be removed from the <see cref="IRepository{T}"/>.</exception>
        public void Delete(T entity)
        {
            _dataSource.Delete(entity);
            this.OnRepositoryModified(RepositoryModification.Deletion, entity);
        }

        /// <summary>
        /// Updates an entity in the <see cref="IRepository{T}"/>.
        /// </summary>
        /// <param name="entity">The entity to update.
        /// Use <see cref="IRepository{T}.Get(int)"/> to query any entity contained in the <see cref="IRepository{T}"/>.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be updated in the <see cref="IRepository{T}"/>.</exception>
        public void Update(T entity)
        {
            _dataSource.Update(entity);
            this.OnRepositoryModified(RepositoryModification.Update, entity);
        }

        /// <summary>
        /// Deletes all entities from the <see cref="IRepository{T}"/>.
        /// </summary>
        public void ClearAll()
        {
            _dataSource.ClearAll();
            // For params, a null argument is passed as a null array, so ModifiedEntities is null
            // for Clear, as documented.
            this.OnRepositoryModified(RepositoryModification.Clear, null);
        }

        /// <summary>
        /// Gets an entity from the <see cref="IRepository{T}"/>.
        /// </summary>
        /// <param name="id">The id of the entity to query.</param>
        /// <returns>Returns the entity with specified id. If the <see cref="IRepository{T}"/> does not contain an entity with given id <c>null</c> will be returned.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="id"/> is less than zero.</exception>
        public T Get(int id)
        {
            // The id check described in the documentation is left entirely to the data source.
            return _dataSource.Get(id);
        }

        /// <summary>
        /// Gets an enumeration of entities from the <see cref="IRepository{T}"/> that satisfy the condition given by <paramref name="predicate"/>.
        /// </summary>
        /// <param name="predicate">A boolean condition or <c>null</c>. Only entities that satisfy this condition will be returned.
        /// Specify <c>null</c> to query all entities contained in the <see cref="IRepository{T}"/>.</param>
        /// <param name="maxCount">The maximum number of entities to return. Must be greater than zero. If set to <c>0</c> no limit is applied.</param>
        /// <returns>Returns entities that satisfy the condition specified by <paramref name="predicate"/> or all entities in the <see cref="IRepository{T}"/> if <paramref name="predicate"/> is <c>null</c>.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount"/> is less than zero.</exception>
        public IEnumerable<T> Get(Expression<Func<T, bool>> predicate = null, int maxCount = 0)
        {
            // The query is handed through unchanged. Whether it runs now or on enumeration depends
            // on the data source.
            return _dataSource.Get(predicate, maxCount);
        }

        /// <summary>
        /// Gets an enumeration of entities from the <see cref="IRepository{T}"/> that satisfy the condition given by <paramref name="predicate"/>.
        /// </summary>
        /// <typeparam name="TSortKey">The type of the value to sort by.</typeparam>
        /// <param name="predicate">A boolean condition or <c>null</c>. Only entities that satisfy this condition will be returned.
        /// Specify <c>null</c> to query all entities contained in the <see cref="IRepository{T}"/>.</param>
        /// <param name="orderBy">A function to extract a key to sort the elements by.</param>
        /// <param name="sortOrder">The order to sort elements in. Specify <c>SortOrder.Ascending</c> or <c>SortOrder.Descending</c>.</param>
        /// <param name="maxCount">The maximum number of entities to return. Must be greater than zero. If set to <c>0</c> no limit is applied.</param>
        /// <returns>Returns entities that satisfy the condition specified by <paramref name="predicate"/> or all entities in the <see cref="IRepository{T}"/> if <paramref name="predicate"/> is <c>null</c>.
        /// The elements are sorted by the value extracted by <paramref name="orderBy"/> in ascending or descending order depending on <paramref name="sortOrder"/>.
        /// </returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount"/> is less than zero.</exception>
        public IEnumerable<T> Get<TSortKey>(Expression<Func<T, bool>> predicate, Expression<Func<T, TSortKey>> orderBy, SortOrder sortOrder, int maxCount = 0)
        {
            // Sorting and limiting are done by the data source.
            return _dataSource.Get<TSortKey>(predicate, orderBy, sortOrder, maxCount);
        }

        /// <summary>
        /// Writes the <see cref="IRepository{T}"/> to a specified file.
        /// </summary>
        /// <param name="path">The path to the file to write.
        /// The file must not exist yet.
        /// </param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is <c>null</c> or <see cref="string.Empty"/>.</exception>
        /// <exception cref="System.IO.IOException">The file already exists or an I/O error occurred.</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The path specified by <paramref name="path" /> is invalid, (for example, it is on an unmapped drive).</exception>
        public void CreateBackup(string path)
        {
            // The backup goes straight to the data source and raises no RepositoryModified event.
            _dataSource.CreateBackup(path);
        }
    }
}
