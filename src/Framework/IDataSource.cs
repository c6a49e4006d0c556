namespace Bravofen.WordPrediction.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    /// <summary>
    /// Provides functionality for storing and retrieving entities that implement <see cref="IEntity"/>.
    /// </summary>
    /// <typeparam name="T">The type of entities.</typeparam>
    public interface IDataSource<T> where T : IEntity
    {
        /// <summary>
        /// Inserts new entities into the data source.
        /// </summary>
        /// <param name="entities">The entities to insert. If <paramref name="entities"/> is <c>null</c>, contains <c>null</c>
        /// entities or contains already existing entities an exception will be thrown and no entities will be added.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entities"/> is <c>null</c>,
        /// equals <c>null</c> or contains <c>null</c>.</exception>
        /// <exception cref="ArgumentException">One or more entities could not be added to the data source.</exception>
        void Insert(params T[] entities);

        /// <summary>
        /// Deletes an entity from the data source.
        /// </summary>
        /// <param name="entity">The entity to delete. If <paramref name="entity"/> is <c>null</c> an exception will be thrown and no entity will be removed.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be removed from the data source.</exception>
        void Delete(T entity);

        /// <summary>
        /// Updates an entity in the data source.
        /// </summary>
        /// <param name="entity">The entity to update.
        /// Use <see cref="IDataSource{T}.Get(int)"/> to query any entity contained in the data source.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be updated in the data source.</exception>
        void Update(T entity);

        /// <summary>
        /// Deletes all entities from the data source.
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Gets an entity from the data source.
        /// </summary>
        /// <param name="id">The id of the entity to query.</param>
        /// <returns>Returns the entity with specified id.
        /// If the data source does not contain an entity with given id <c>null</c> will be returned.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="id"/> is less than zero.</exception>
        T Get(int id);

        /// <summary>
        /// Gets an enumeration of entities from the data source that satisfy the condition given by <paramref name="predicate"/>.
        /// </summary>
        /// <param name="predicate">A boolean condition or <c>null</c>. Only entities that satisfy this condition will be returned.
        /// Specify <c>null</c> to query all entities contained in the data source.</param>
        /// <param name="maxCount">The maximum number of entities to return. If set to <c>0</c> no limit is applied.</param>
        /// <returns>Returns entities that satisfy the condition specified by <paramref name="predicate"/>
        /// or all entities in the data source if <paramref name="predicate"/> is <c>null</c>.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount"/> is less than zero.</exception>
        IEnumerable<T> Get(Expression<Func<T, bool>> predicate = null, int maxCount = 0);

        /// <summary>
        /// Gets an enumeration of entities from the data source that satisfy the condition given by <paramref name="predicate"/>.
        /// </summary>
        /// <typeparam name="TSortKey">The type of the value to sort by.</typeparam>
        /// <param name="predicate">A boolean condition or <c>null</c>. Only entities that satisfy this condition will be returned.
        /// Specify <c>null</c> to query all entities contained in the data source.</param>
        /// <param name="orderBy">A function to extract a key to sort the elements by.</param>
        /// <param name="sortOrder">The order to sort elements in. Specify <see cref="SortOrder.Ascending" /> or <see cref="SortOrder.Descending" />.</param>
        /// <param name="maxCount">The maximum number of entities to return. Must be greater than zero. If set to <c>0</c> no limit is applied.</param>
        /// <returns>
        /// Returns entities that satisfy the condition specified by <paramref name="predicate" />
        /// or all entities in the data source if <paramref name="predicate" /> is <c>null</c>.
        /// The elements are sorted by the value extracted by <paramref name="orderBy" /> in ascending or descending order depending on <paramref name="sortOrder"/>.
        /// </returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount" /> is less than zero.</exception>
        IEnumerable<T> Get<TSortKey>(Expression<Func<T, bool>> predicate, Expression<Func<T, TSortKey>> orderBy, SortOrder sortOrder, int maxCount = 0);

        /// <summary>
        /// Writes the data source to a specified file.
        /// </summary>
        /// <param name="path">The path to the file to write.
        /// The file must not exist yet.
        /// </param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is <c>null</c> or empty.</exception>
        /// <exception cref="System.IO.IOException">The file already exists or an I/O error occurred.</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The path specified by <paramref name="path" /> is invalid, (for example, it is on an unmapped drive).</exception>
        void CreateBackup(string path);
    }
}
