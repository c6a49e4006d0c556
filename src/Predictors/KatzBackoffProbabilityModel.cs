using System;
using System.Linq;
using Bravofen.WordPrediction.Framework;
using Bravofen.WordPrediction.NGrams;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Represents a probability estimator that uses Katz backoff.
  /// </summary>
  /// <remarks>
  /// Implementation based upon http://recognize-speech.com/language-model/n-gram-model/comparison and the original paper:
  /// http://www.cs.columbia.edu/2007/seminar/CJTaylor/katz1987.pdf
  /// </remarks>
  [Obsolete("Probability calculation is yet too slow; use the SimpleBackoffProbabilityModel instead.")]
  public class KatzBackoffProbabilityModel : IProbabilityProvider<NGram>, ISmoothing<NGram>
  {
    private ILanguageModel<NGram> _languageModel;
    private ISmoothing<NGram> _goodTuringSmoothing;

    /// <summary>
    /// Creates a new instance of an <see cref="KatzBackoffProbabilityModel"/> instance given a <see cref="ILanguageModel{T}"/>.
    /// </summary>
    /// <param name="languageModel">The language model the probability provider is to use.</param>
    /// <exception cref="ArgumentNullException">The given language model was <code>null</code>.</exception>
    public KatzBackoffProbabilityModel(ILanguageModel<NGram> languageModel)
    {
      if (languageModel == null)
      {
        throw new ArgumentNullException("languageModel");
      }

      _languageModel = languageModel;
      _goodTuringSmoothing = new GoodTuringSmoothing<NGram>(languageModel);
    }
    #region IProbabilityProvider implementation

    /// <summary>
    /// Gets the Katz-backoff probability of a given N-Gram.
    /// </summary>
    /// <param name="entity">The N-Gram to estimate the probability for.</param>
    /// <returns>Backoff probability in the range [0; 1]</returns>
    public double GetProbability(NGram entity)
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

      if (frequencyOfOccurrence > 0)
      {
        // Seen n-grams take a discounted relative frequency, and the mass removed is handed to
        // unseen n-grams through alpha.
        return GetDiscountingFactor(entity) * frequencyOfOccurrence / baseFrequencyOfOccurrence;
      }

      if (cardinality == 1)
      {
        return 0;
      }

      // use the language model's shortened cardinality entity to produce a recursive probability estimate
      return GetAlphaForBase(entity) * GetProbability(_languageModel.GetReducedCardinalityEntity(entity));
    }
    #endregion

    /// <summary>
    /// Gets the minimum number of times that the N-Gram is to occur in the given <see cref="ILanguageModel{T}"/>.
    /// </summary>
    /// <param name="entity">The N-Gram to check.</param>
    /// <returns>Threshold of the Good-Turing discounting.</returns>
    protected long GetDiscountingThreshold(NGram entity)
    {
      int cardinality = _languageModel.GetCardinality(entity);

      if (cardinality > 1)
      {
        // Counts above 5 for n-grams of two or more words are treated as reliable and left
        // undiscounted.
        return 5; // any NGram-frequency that is bigger than that will not be discounted
      }

      if (cardinality == 1)
      {
        // A unigram threshold of 0 means every positive unigram count exceeds it and stays
        // undiscounted.
        return 0;
      }

      throw new ArgumentException("The given entity's cardinality was less than 1.");
    }

    /// <summary>
    /// Gets the ratio of an discounted frequency to the actual given frequency of occurrence.
    /// </summary>
    /// <param name="entity">The N-Gram to calculate the discounting factor for.</param>
    /// <returns>Ratio of discounting and actual frequency of occurrence.</returns>
    protected double GetDiscountingFactor(NGram entity)
    {
      if (entity == null)
      {
        throw new ArgumentNullException("entity");
      }

      long frequencyOfOccurrence = _languageModel.GetFrequency(entity);

      // Only seen entities can be discounted; the factor would otherwise divide by zero.
      if (frequencyOfOccurrence <= 0)
      {
        throw new ArgumentException("The frequency of occurrence of the given entity is less than or equals zero.");
      }

      return GetDiscountedFrequency(entity) / frequencyOfOccurrence;
    }

    #region ISmoothing implementation

    /// <summary>
    /// Gets the frequency discounted using Good-Turing (see http://www.cs.columbia.edu/2007/seminar/CJTaylor/katz1987.pdf).
    /// </summary>
    /// <param name="entity">The entity to provide the discounted frequency for.</param>
    /// <returns>The discounted or accounted for frequency.</returns>
    /// <exception cref="ArgumentException">The language model cannot give an appropriate estimate.</exception>
    public double GetDiscountedFrequency(NGram entity)
    {
      if (entity == null)
      {
        throw new ArgumentNullException("entity");
      }

      long frequencyOfOccurrence = _languageModel.GetFrequency(entity);
      long discountingThreshold = GetDiscountingThreshold(entity);

      // At or below the threshold the Katz formula applies: (r* - r·(k + 1)·N(k + 1)/N(1)) / (1 -
      // (k + 1)·N(k + 1)/N(1)), with k as the threshold.
      if (frequencyOfOccurrence > discountingThreshold)
      {
        return frequencyOfOccurrence;
      }

      // using a format similar to Katz
      double discountedFrequency = _goodTuringSmoothing.GetDiscountedFrequency(entity);
      long numNGramsOfNextFrequency = _languageModel.GetNumberOfEntitiesWithSameFrequency(discountingThreshold + 1, entity);
      long numNGramsOfLowestFrequency = _languageModel.GetNumberOfEntitiesWithSameFrequency(1, entity);

      // N(1) is the denominator of both ratios, so it must be non-zero.
      if (numNGramsOfLowestFrequency == 0)
      {
        throw new InvalidOperationException("The language model does not contain entities of the given entity's cardinality with a frequency of occurrence of 1.");
      }

      return (discountedFrequency - (double)(frequencyOfOccurrence * (discountingThreshold + 1)) * numNGramsOfNextFrequency / numNGramsOfLowestFrequency) /
        (1 - (double)(discountingThreshold + 1) * numNGramsOfNextFrequency / numNGramsOfLowestFrequency);
    }
    #endregion

    /// <summary>
    /// Gets the alpha-fraction of the left-over probability mass for a given N-Gram's base.
    /// </summary>
    /// <param name="entity">The N-Gram to calculate alpha for.</param>
    /// <returns>Percentage of left-over probability mass in the given N-Gram's base.</returns>
    protected double GetAlphaForBase(NGram entity)
    {
      if (entity == null)
      {
        throw new ArgumentNullException("entity");
      }

      if (entity.GetCardinality() < 2)
      {
        throw new ArgumentException("The entity's cardinality was less than 2.");
      }

      var entitiesOfSameBase = _languageModel.GetEntitiesWithSameBase(entity);

      // Alpha is the probability mass left unused by the seen n-grams of this base, divided by the
      // mass left unused by their shortened forms.
      double leftOverProbabilityMass = 1 - entitiesOfSameBase
        .Where(x => x.FrequencyOfOccurrence > 0) // calculate the probability mass of all entities that exist
        .Sum(x => GetProbability(x));

      // calculate the sum of probabilities, but using the reduced cardinality entity of the entities with the same base
      var translatedEntities = entitiesOfSameBase
        .Where(x => x.FrequencyOfOccurrence > 0) // calculate the probability mass of all entities that exist
        .Select(x => _languageModel.GetReducedCardinalityEntity(x));

      double probabilityMassOfReducedCardinalityEntities = 1 - translatedEntities.Sum(x => GetProbability(x));

      // The comparison to zero is exact; a very small non-zero denominator still passes and may
      // give a large alpha.
      if (probabilityMassOfReducedCardinalityEntities == 0)
      {
        throw new ArgumentException("The left-over probability could not be calculated for the given entity.");
      }

      return leftOverProbabilityMass / probabilityMassOfReducedCardinalityEntities;
    }
  }
}
