using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravofen.WordPrediction.Framework;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Implementes an <see cref="IPredictor{T}"/> combiner that combines multiple <see cref="IPredictor{T}"/> by using the maximum predicted probability.
  /// </summary>
  /// <typeparam name="T">Type to predict.</typeparam>
  public class MaxProbabilityPredictorCombiner<T> : IPredictor<T>
  {
    private LinkedList<IPredictor<T>> _predictors;

    /// <summary>
    /// Creates a new instance of an <see cref="MaxProbabilityPredictorCombiner{T}"/> instance with the given <see cref="IPredictor{T}"/>.
    /// </summary>
    /// <param name="predictors">The predictors bundled with this implementation.</param>
    public MaxProbabilityPredictorCombiner(IEnumerable<IPredictor<T>> predictors)
    {
      if (predictors == null)
      {
        throw new ArgumentNullException("predictors");
      }

      _predictors = new LinkedList<IPredictor<T>>(predictors);
    }

    #region IPredictor<T> implementation
    /// <summary>
    /// Gets a value if learning is possible.
    /// Learning is possible as soon as any predictor can learn.
    /// </summary>
    public bool CanLearn
    {
      get
      {
        return _predictors.Any(x => x.CanLearn);
      }
    }

    /// <summary>
    /// Learns from the given item.
    /// </summary>
    /// <remarks>All predictors of this implementation that can learn, will learn from the given item.</remarks>
    /// <param name="item">The item to learn from.</param>
    /// <exception cref="ArgumentNullException">The given item was <code>null</code>.</exception>
    public void Learn(T item)
    {
      // Predictors that cannot learn are skipped rather than called, because some of them throw
      // from Learn.
      foreach (IPredictor<T> predictor in _predictors)
      {
        if (predictor.CanLearn)
        {
          predictor.Learn(item);
        }
      }
    }

    /// <summary>
    /// Predicts up to a maximum number of <see cref="Prediction{T}"/> items based on all the predictors used. 
    /// </summary>
    /// <param name="maxPredictions">The maximum number of predictions to produce. The actually produced number of predictions depends on the predictor in use.</param>
    /// <returns>Predicted set of possible items of fewer or exactly the given number of predictions, or an empty set of none could be estimated.</returns>
    /// <exception cref="ArgumentOutOfRangeException">The given maximum number of predictions was less than zero.</exception>
    public IList<Prediction<T>> Predict(int maxPredictions)
    {
      if (maxPredictions < 0)
      {
        throw new ArgumentOutOfRangeException("maxPredictions", maxPredictions, "Parameter was less than zero.");
      }

      // Capacity is an initial size only, so an empty predictor list or a zero maxPredictions
      // still gives a valid, empty dictionary.
      ConcurrentDictionary<T, Prediction<T>> combinedPredictions = new ConcurrentDictionary<T, Prediction<T>>(Math.Max(_predictors.Count, 1), _predictors.Count * maxPredictions);

      // Predictors run in parallel, so each one's Predict must tolerate being called concurrently
      // with the others; the dictionary absorbs the concurrent writes.
      Parallel.ForEach(_predictors, predictor =>
      {
        foreach (Prediction<T> prediction in predictor.Predict(maxPredictions))
        {
          // Duplicate items keep the highest probability any predictor gave; e.g. 0.2 from one and
          // 0.5 from another yields 0.5. The update delegate may run more than once under
          // contention, which is harmless because Max is idempotent.
          combinedPredictions.AddOrUpdate(
            prediction.Item, // key
            prediction, // value added 
            (k, v) => { return new Prediction<T>(k, Math.Max(v.Probability, prediction.Probability)); }); // returns a new probability prediction consisting of the given key and the maximum probability known
        }
      });

      // The merged order is by probability only, so ties between predictors have no defined order.
      return combinedPredictions.Values
        .OrderByDescending(x => x.Probability)
        .Take(maxPredictions)
        .ToList();
    }
    #endregion
  }
}
