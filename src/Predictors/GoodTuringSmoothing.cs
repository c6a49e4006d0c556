using System;
using Bravofen.WordPrediction.Framework;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Good-Turing discounted count: (r + 1) · N(r + 1) / N(r), where r is the entity's frequency and
  /// N(x) is the number of entities that share count x.
  /// </summary>
  internal class GoodTuringSmoothing<T> : ISmoothing<T>
  {
    private ILanguageModel<T> _languageModel;

    /// <summary>
    /// Creates a new instance of an <see cref="GoodTuringSmoothing{T}"/> instance given a <see cref="ILanguageModel{T}"/>.
    /// </summary>
    /// <param name="languageModel">The language model the smoothing is to use.</param>
    /// <exception cref="ArgumentNullException">The given language model was <code>null</code>.</exception>
    public GoodTuringSmoothing(ILanguageModel<T> languageModel)
    {
      if (languageModel == null)
      {
        throw new ArgumentNullException("probabilityProvider");
      }

      _languageModel = languageModel;
    }

    #region ISmoothing<T> implementation
    /// <summary>
    /// Gets the discounted frequency based on Good-Turing as described in http://recognize-speech.com/language-model/n-gram-model/comparison.
    /// </summary>
    /// <param name="entity">The entity to provide the discounted frequency for.</param>
    /// <returns>The discounted or accounted for frequency.</returns>
    /// <exception cref="ArgumentException">No entities share the frequency of the given entity or the language model cannot give an appropriate estimate.</exception>
    public double GetDiscountedFrequency(T entity)
    {
      if (entity == null)
      {
        throw new ArgumentNullException("entity");
      }

      long actualFrequency = _languageModel.GetFrequency(entity);
      long numEntitiesOfSameFrequency = _languageModel.GetNumberOfEntitiesWithSameFrequency(actualFrequency, entity);
      long numEntitiesOfNextFrequency = _languageModel.GetNumberOfEntitiesWithSameFrequency(actualFrequency + 1, entity);

      // Division by zero is refused; an N(r + 1) of zero is allowed and yields a discounted count
      // of zero.
      if (numEntitiesOfSameFrequency == 0)
      {
        throw new ArgumentException("No entities share the given entity's frequency of occurrence or the language model cannot give an appropriate estimate.");
      }

      // E.g. r = 2, N(2) = 10 and N(3) = 4 give 3 · 4 / 10 = 1.2.
      return (double)(actualFrequency + 1) * numEntitiesOfNextFrequency / numEntitiesOfSameFrequency;
    }
    #endregion
  }
}
