using System;
using Bravofen.WordPrediction.Framework;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Represents a probability estimator that uses a simple backoff given a <see cref="ILanguageModel{T}"/>.
  /// </summary>
  /// <typeparam name="T">The type to estimate the probability of.</typeparam>
  public class SimpleBackoffProbabilityModel<T> : IProbabilityProvider<T>
  {
    private ILanguageModel<T> _languageModel;

    /// <summary>
    /// Creates a new instance of an <see cref="SimpleBackoffProbabilityModel{T}"/> instance given a <see cref="ILanguageModel{T}"/>.
    /// </summary>
    /// <param name="languageModel">The language model the probability provider is to use.</param>
    /// <exception cref="ArgumentNullException">The given language model was <code>null</code>.</exception>
    public SimpleBackoffProbabilityModel(ILanguageModel<T> languageModel)
    {
      if (languageModel == null)
      {
        throw new ArgumentNullException("languageModel");
      }

      _languageModel = languageModel;
    }
    #region IProbabilityProvider implementation

    /// <summary>
    /// Gets the probability of a given entity.
    /// </summary>
    /// <remarks>
    /// If the frequency of occurrence of the entity is zero, the estimation will fallback to the next length.
    /// </remarks>
    /// <param name="entity">The entity whose probability should be estimated.</param>
    /// <returns>The probability of the given entity in the range [0; 1].</returns>
    /// <exception cref="ArgumentNullException">The given entity was <code>null</code>.</exception>
    public double GetProbability(T entity)
    {
      if (entity == null)
      {
        throw new ArgumentNullException("entity");
      }

      long frequencyOfOccurrence = _languageModel.GetFrequency(entity);
      long baseFrequencyOfOccurrence = _languageModel.GetBaseEntityFrequency(entity);
      int cardinality = _languageModel.GetCardinality(entity);

      if (frequencyOfOccurrence < 0)
      {
        throw new ArgumentException("The frequency of occurrence of the given entity is less than zero.");
      }

      // Observed entities use their relative frequency, e.g. 3 occurrences under a base of 12 give
      // 0.25.
      if (frequencyOfOccurrence > 0)
      {
        // A positive count under a zero base means the model is inconsistent, so this throws
        // rather than dividing by zero.
        if (baseFrequencyOfOccurrence == 0)
        {
          throw new ArgumentException("The language model does not contain a basic population for the given entity.");
        }

        return (double)frequencyOfOccurrence / baseFrequencyOfOccurrence;
      }

      // Unigrams are the end of the backoff, so an unseen single word scores zero.
      if (cardinality == 1)
      {
        return 0;
      }

      // An unseen entity recurses on the shorter entity with no weighting, so the results do not
      // form a normalised distribution.
      return GetProbability(_languageModel.GetReducedCardinalityEntity(entity));
    }
    #endregion
  }
}
