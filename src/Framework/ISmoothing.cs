namespace Bravofen.WordPrediction.Framework
{
    using System;

    /// <summary>
    /// Provides discounted frequencies for <see cref="IEntity"/>s which might be used by predictors and smoothing algorithms.
    /// </summary>
    /// <typeparam name="T">The type of entities. This type must also implement <see cref="IEntity"/>.</typeparam>
    internal interface ISmoothing<T>
    {
        /// <summary>
        /// Gets the discounted frequency of a specified entity.
        /// </summary>
        /// <param name="entity">The <see cref="IEntity"/>.</param>
        /// <returns>The discounted frequency of <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> is <c>null</c>.</exception>
        double GetDiscountedFrequency(T entity);
    }
}
