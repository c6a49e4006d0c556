using System;
using Bravofen.WordPrediction.Framework;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Identity smoothing: returns the raw frequency, so it can stand in for any ISmoothing without
  /// discounting.
  /// </summary>
  internal class NoSmoothing<T> : ISmoothing<T>
  {
    private ILanguageModel<T> _model;

    /// <summary>
    /// Creates a new instance of an <see cref="NoSmoothing{T}"/> instance given a <see cref="ILanguageModel{T}"/>.
    /// </summary>
    /// <param name="model">The language model the smoothing is to use.</param>
    /// <exception cref="ArgumentNullException">The given language model was <code>null</code>.</exception>
    public NoSmoothing(ILanguageModel<T> model)
    {
      if (model == null)
      {
        throw new ArgumentNullException("probabilityProvider");
      }

      _model = model;
    }

    #region ISmoothing<T> implementation
    /// <summary>
    /// Gets the actual frequency of occurrence of the given entity.
    /// </summary>
    /// <param name="entity">The entity to provide the discounted frequency for.</param>
    /// <returns>The discounted or accounted for frequency.</returns>
    public double GetDiscountedFrequency(T entity)
    {
      if (entity == null)
      {
        throw new ArgumentNullException("entity");
      }

      return _model.GetFrequency(entity);
    }
    #endregion
  }
}
