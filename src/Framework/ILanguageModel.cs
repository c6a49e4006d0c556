namespace Bravofen.WordPrediction.Framework
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides probabilities for entities. Only entities that already have been used to build the <see cref="ILanguageModel{T}"/> are considered.
    /// </summary>
    /// <typeparam name="T">The type of entities accepted by the language model.</typeparam>
    public interface ILanguageModel<T>
    {
        /// <summary>
        /// Gets the maximum cardinality of entities in the <see cref="ILanguageModel{T}"/>. Entities with a <see cref="IEntity.Cardinality"/> greater than
        /// the maximum cardinality cannot be used to generate predictions and cannot be passed as arguments to any member of <see cref="ILanguageModel{T}"/>.
        /// </summary>
        int MaxCardinality { get; }

        /// <summary>
        /// Instantiates a new entity of the generic type <typeparamref name="T"/>.
        /// 
        /// Note that <paramref name="context"/> will be interpreted differently according to the considered context awareness:
        /// 
        /// If an unigram model "I usually drink coke, sometimes coffee." is being considered and <paramref name="context"/> equals
        /// "I usually dr", then "drink" will be instantiated.
        /// </summary>
        /// <param name="context">The context.</param>
        T CreateEntity(string context);

        /// <summary>
        /// Gets the frequency of a specified entity, i.e. the number of times it has been encountered while building the <see cref="ILanguageModel{T}"/>.
        /// </summary>
        /// <param name="entity">The entity whose frequency to return.</param>
        /// <returns>The frequency of <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> is <c>null</c>.</exception>
        long GetFrequency(T entity);

        /// <summary>
        /// Gets the entity with the same content as <paramref name="referenceEntity"/>.
        /// This might be required by frameworks like WPF to correctly update data bindings.
        /// </summary>
        /// <param name="referenceEntity">The entity to search for. If <paramref name="referenceEntity"/> is <c>null</c> 
        /// this method will return <c>null</c>.</param>
        /// <returns>The entity with the same content as <paramref name="referenceEntity"/>. If no such entity exists
        /// method will return <c>null</c>.</returns>
        T GetEntity(T referenceEntity);

        /// <summary>
        /// Gets the most probable entity with one less <see cref="IEntity.Cardinality" /> than <paramref name="entity" />. This might be required by
        /// smoothing algorithms, for example to compute the frequency of higher cardinality entities.
        /// </summary>
        /// <param name="entity">The <see cref="IEntity"/> whose frequency to compute.</param>
        /// <returns>Returns the base <see cref="IEntity"/> or <c>null</c> if the <paramref name="entity"/> has a cardinality of one.</returns>
        T GetBaseEntity(T entity);

        /// <summary>
        /// Gets the frequency of the most probable <see cref="IEntity" /> with one cardinality level less than <paramref name="entity" />.
        /// This might be required by smoothing algorithms, for example to compute the frequency of higher cardinality entities.
        /// </summary>
        /// <param name="entity">The <see cref="IEntity"/> whose frequency to compute.</param>
        /// <returns>Returns the frequency of the most probable base <see cref="IEntity"/> or zero if the <paramref name="entity"/>
        /// has a cardinality of one.</returns>
        long GetBaseEntityFrequency(T entity);

        /// <summary>
        /// Gets all entities with the same base as <paramref name="referenceEntity"/> sorted by their <see cref="IEntity.Frequency"/>. See <see cref="GetBaseEntity"/>
        /// for more information.
        /// </summary>
        /// <param name="referenceEntity">The entity.</param>
        /// <param name="filter">The entities to get must start with filter.
        /// If it is <c>null</c> or <see cref="string.Empty"/> all entities are returned.</param>
        /// <param name="sortOrder">The sort order of the entities with the same frequency.</param>
        /// <returns>All entities with the same base as <paramref name="referenceEntity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="referenceEntity"/> is <c>null</c>.</exception>
        IEnumerable<T> GetEntitiesWithSameBase(T referenceEntity, string filter = null, SortOrder sortOrder = SortOrder.None);

        /// <summary>
        /// Gets the number of <see cref="IEntity"/>s with the same <see cref="IEntity.Frequency"/> but different
        /// <see cref="IEntity.Cardinality"/> as specified by <paramref name="referenceEntity"/>.
        /// </summary>
        /// <param name="frequency">The frequency of interest.</param>
        /// <param name="referenceEntity">The entity specifying the cardinality of interest.</param>
        /// <returns>The number of entities matching the specified <paramref name="frequency"/> and <paramref name="referenceEntity"/>'s
        /// <see cref="IEntity.Cardinality"/>.</returns>
        long GetNumberOfEntitiesWithSameFrequency(long frequency, T referenceEntity);

        /// <summary>
        /// Gets the cardinality of an entity.
        /// </summary>
        /// <param name="entity">The entity to return the cardinality of.</param>
        /// <returns>The cardinality of <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> is <c>null</c>.</exception>
        /// <remarks>Note that <paramref name="entity"/> itself can contain fewer words or characters.
        /// For example in an <see cref="IEntity"/> object representing a text of cardinality 3
        /// a word of cardinality 1 could be stored.
        /// </remarks>
        int GetCardinality(T entity);

        /// <summary>
        /// Gets the higher cardinality entity stored in a specified entity.
        /// For example if an entity stores "acb" and "ab" is requested and "acb" is not yet stored, "acb" will be returned.
        /// </summary>
        /// <param name="entity">The entity to return the reduced form of.</param>
        /// <returns>The entity with higher cardinality than <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The <see cref="IEntity.Cardinality"/> of <paramref name="entity"/> is already <see cref="int.MaxValue"/>.</exception>
        T GetReducedCardinalityEntity(T entity);
    }
}
