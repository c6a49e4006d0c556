namespace Bravofen.WordPrediction.DataSource
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Bravofen.WordPrediction.Framework;

    /// <summary>
    /// Provides a way to use an <see cref="IDataSource{T}"/> that accepts only objects implementing a derived interface instead of a base interface.
    /// </summary>
    /// <typeparam name="TBase">The type of entities accepted by this implementation <see cref="IDataSource{T}"/>.</typeparam>
    /// <typeparam name="TDerived">The type of entities accepted by the wrapped <see cref="IDataSource{T}"/>.</typeparam>
    internal class DataSourceEntityAdapter<TBase, TDerived> : IDataSource<TBase> where TBase : IEntity where TDerived : TBase
    {
        private IDataSource<TDerived> _dataSource;

        private Converter<TBase, TDerived> _converter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceEntityAdapter{TBase, TDerived}"/> class.
        /// </summary>
        /// <param name="dataSource">The data source that only accepts entities of type <typeparamref name="TDerived"/>.</param>
        /// <param name="converter">A function that converts from <typeparamref name="TBase"/> to <typeparamref name="TDerived"/>.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="dataSource" /> or <paramref name="converter" /> is <c>null</c>.</exception>
        public DataSourceEntityAdapter(IDataSource<TDerived> dataSource, Converter<TBase, TDerived> converter)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            _dataSource = dataSource;
            _converter = converter;
        }

        /// <summary>
        /// Inserts new entities into the data source.
        /// </summary>
        /// <param name="entities">The <typeparamref name="TBase"/> entities to insert. This method will create new entities of type 
        /// <typeparamref name="TDerived"/> based on the properties of the <typeparamref name="TBase"/> objects. If 
        /// the data source assigns new ids to the newly inserted entities this method will update the id of the <typeparamref name="TBase"/>
        /// objects to match the corresponding ids in the <typeparamref name="TDerived"/> objects.
        /// If <paramref name="entities" /> is <c>null</c>, contains <c>null</c> entities or contains already existing entities an exception will be thrown and no entities will be added.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entities" /> is <c>null</c>, equals <c>null</c> or contains <c>null</c>.</exception>
        /// <exception cref="ArgumentException">One or more entities could not be added to the data source.</exception>
        public void Insert(params TBase[] entities)
        {
            // The conversion must produce new TDerived objects that carry the base values. The ids
            // are copied back afterwards, so edits made later to the derived objects do not reach
            // the caller.
            TDerived[] derivedEntities = entities.Select(x => _converter(x)).ToArray();
            _dataSource.Insert(derivedEntities);

            // This relies on the inner data source filling in Id on the same array instances it
            // received, in the same order.
            for (int i = 0; i < entities.Length; i++)
            {
                entities[i].Id = derivedEntities[i].Id;
            }
        }

        /// <summary>
        /// Deletes an entity from the data source.
        /// </summary>
        /// <param name="entity">The entity to delete. If <paramref name="entity" /> is <c>null</c> an exception will be thrown and no entity will be removed.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be removed from the data source.</exception>
        public void Delete(TBase entity)
        {
            // Delete and Update convert the entity anew, so the converter must carry the Id
            // across, or the wrong row is matched.
            _dataSource.Delete(_converter(entity));
        }

        /// <summary>
        /// Updates an entity in the data source.
        /// </summary>
        /// <param name="entity">The entity to update.
        /// Use <see cref="IDataSource{T}.Get(int)" /> to query any entity contained in the data source.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="entity" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The entity could not be updated in the data source.</exception>
        public void Update(TBase entity)
        {
            _dataSource.Update(_converter(entity));
        }

        /// <summary>
        /// Deletes all entities from the data source.
        /// </summary>
        public void ClearAll()
        {
            _dataSource.ClearAll();
        }

        /// <summary>
        /// Gets an entity from the data source.
        /// </summary>
        /// <param name="id">The id of the entity to query.</param>
        /// <returns>Returns the entity with specified id.
        /// If the data source does not contain an entity with given id <c>null</c> will be returned.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="id"/> is less than zero.</exception>
        public TBase Get(int id)
        {
            // A TDerived value is a TBase, so no conversion is needed on the way out.
            return _dataSource.Get(id);
        }

        /// <summary>
        /// Gets an enumeration of entities from the data source that satisfy the condition given by <paramref name="predicate"/>.
        /// </summary>
        /// <param name="predicate">A boolean condition or <c>null</c>. Only entities that satisfy this condition will be returned.
        /// Specify <c>null</c> to query all entities contained in the data source.</param>
        /// <param name="maxCount">The maximum number of entities to return. Must be greater than zero. If set to <c>0</c> no limit is applied.</param>
        /// <returns>Returns entities that satisfy the condition specified by <paramref name="predicate"/> or all entities in the data source if <paramref name="predicate"/> is <c>null</c>.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount"/> is less than zero.</exception>
        public IEnumerable<TBase> Get(Expression<Func<TBase, bool>> predicate = null, int maxCount = 0)
        {
            Expression<Func<TDerived, bool>> derivedPredicate = null;
            if (predicate != null)
            {
                // The lambda parameter is typed as TBase, so the inner query would not accept it.
                // The body is rebuilt around a TDerived parameter instead.
                ParameterExpression param = Expression.Parameter(typeof(TDerived));
                var visitor = new ChangeExpressionVisitor(predicate.Parameters[0], param);
                derivedPredicate = Expression.Lambda<Func<TDerived, bool>>(visitor.Visit(predicate.Body), param);
            }

            // Cast only relabels the element type. Filtering still happens in the inner data
            // source.
            return _dataSource.Get(derivedPredicate, maxCount).Cast<TBase>();
        }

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
        /// Returns entities that satisfy the condition specified by <paramref name="predicate"/> or all entities in the data source if <paramref name="predicate"/> is <c>null</c>.
        /// The elements are sorted by the value extracted by <paramref name="orderBy" /> in ascending or descending order depending on <paramref name="sortOrder"/>.
        /// </returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="maxCount" /> is less than zero.</exception>
        public IEnumerable<TBase> Get<TSortKey>(Expression<Func<TBase, bool>> predicate, Expression<Func<TBase, TSortKey>> orderBy, SortOrder sortOrder, int maxCount = 0)
        {
            Expression<Func<TDerived, bool>> derivedPredicate = null;
            Expression<Func<TDerived, TSortKey>> derivedOrderBy = null;
            if (predicate != null)
            {
                ParameterExpression param = Expression.Parameter(typeof(TDerived));
                var visitor = new ChangeExpressionVisitor(predicate.Parameters[0], param);
                derivedPredicate = Expression.Lambda<Func<TDerived, bool>>(visitor.Visit(predicate.Body), param);
            }

            // Unlike the predicate path, this keeps orderBy null when none is given, and the inner
            // source then leaves the order unchanged.
            if (orderBy != null)
            {
                ParameterExpression param = Expression.Parameter(typeof(TDerived));
                var visitor = new ChangeExpressionVisitor(orderBy.Parameters[0], param);
                // Member accesses in the rebuilt body still refer to members declared on TBase.
                // They resolve because TDerived derives from TBase.
                derivedOrderBy = Expression.Lambda<Func<TDerived, TSortKey>>(visitor.Visit(orderBy.Body), param);
            }

            return _dataSource.Get(derivedPredicate, derivedOrderBy, sortOrder, maxCount).Cast<TBase>();
        }

        /// <summary>
        /// Writes the data source to a specified file.
        /// </summary>
        /// <param name="path">The path to the file to write.
        /// The file must not exist yet.
        /// </param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is <c>null</c> or <see cref="string.Empty"/>.</exception>
        /// <exception cref="System.IO.IOException">The file already exists or an I/O error occurred.</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The path specified by <paramref name="path" /> is invalid, (for example, it is on an unmapped drive).</exception>
        public void CreateBackup(string path)
        {
            _dataSource.CreateBackup(path);
        }
    }
}
