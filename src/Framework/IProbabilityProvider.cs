namespace Bravofen.WordPrediction.Framework
{
    using System;

    /// <summary>
    /// Provides probabilities for entities.
    /// </summary>
    /// <typeparam name="T">The type of entities.</typeparam>
    public interface IProbabilityProvider<T>
    {
        /// <summary>
        /// Gets the probability of a specified entity.
        /// </summary>
        /// <param name="entity">The entity to query the probability of.</param>
        /// <returns>The probability of <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> is <c>null</c>.</exception>
        double GetProbability(T entity);
    }
}
