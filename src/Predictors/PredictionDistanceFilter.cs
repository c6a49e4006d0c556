using System;
using System.Collections.Generic;
using System.Linq;
using Bravofen.WordPrediction.Framework;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Represents a predictor that filters incomplete predictions by a given minimum distance.
  /// </summary>
  public class PredictionDistanceFilter : IPredictor<string>
  {
    private IPredictor<string> _predictor;
    private PredictionContext _context;

    private int _minDistanceRequired;
    /// <summary>
    /// Gets or sets the minimum distance required.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">The given parameter was less than zero.</exception>
    public int MinDistanceRequired
    {
      get
      {
        return _minDistanceRequired;
      }
      set
      {
        if (value < 0)
        {
          throw new ArgumentOutOfRangeException("MinDistanceRequired", value, "Parameter was less than zero.");
        }

        _minDistanceRequired = value;
      }
    }

    /// <summary>
    /// Creates a new instance of an <see cref="PredictionDistanceFilter"/> instance.
    /// </summary>
    /// <param name="predictor">Predictor to wrap.</param>
    /// <param name="context">Context to use.</param>
    /// <param name="minDistanceRequired">Minimal distance required.</param>
    /// <exception cref="ArgumentNullException">The predictor or the prediction context parameter is <code>null</code>.</exception>
    /// <exception cref="ArgumentOutOfRangeException">The minimum distance required is less than zero.</exception>
    public PredictionDistanceFilter(IPredictor<string> predictor, PredictionContext context, int minDistanceRequired)
    {
      if (predictor == null)
      {
        throw new ArgumentNullException("predictor");
      }
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }
      if (minDistanceRequired < 0)
      {
        throw new ArgumentOutOfRangeException("minDistanceRequired", minDistanceRequired, "Parameter was less than zero.");
      }

      _predictor = predictor;
      _context = context;
      _minDistanceRequired = minDistanceRequired;
    }

    #region IPredictor<string> implementation
    /// <summary>
    /// Gets a value indicating whether the prediction engine can learn.
    /// </summary>
    public bool CanLearn
    {
      get
      {
        return _predictor.CanLearn;
      }
    }

    /// <summary>
    /// Learns from the item passed.
    /// </summary>
    /// <param name="item">The item to learn from.</param>
    public void Learn(string item)
    {
      _predictor.Learn(item);
    }

    /// <summary>
    /// Predicts the best available predictions that are at least X characters distant (i.e. the user needs to type at least X more characters to start using the prediction).
    /// </summary>
    /// <param name="maxPredictions">The maximum number of predictions to produce. The actually produced number of predictions depends on the predictor in use.</param>
    /// <returns>Predicted set of possible items of fewer or exactly the given number of predictions, or an empty set of none could be estimated.</returns>
    /// <exception cref="ArgumentOutOfRangeException">The given maximum number of predictions was less than zero.</exception>
    public IList<Prediction<string>> Predict(int maxPredictions)
    {
      if (maxPredictions < 0)
      {
        throw new ArgumentOutOfRangeException("maxPredictions", maxPredictions, "Parameter was less than zero.");
      }
      
      // The previous result is kept so the loop can tell whether a larger request brought anything
      // new.
      IList<Prediction<string>> predictions = new List<Prediction<string>>(); // updated after each run
      IList<Prediction<string>> previousPredictions = new List<Prediction<string>>(); // best found before going to the next step
      IList<Prediction<string>> filteredPredictions = new List<Prediction<string>>();
      
      string prefix = _context.LastIncompleteWord;
      int scaleFactor = 1;

      // get up to maxPredictions of filtered predictions
      // we do this by querying the predictor decorated with an increasing number of requested results starting with maxPredictions, multiplied with same scale factor each run
      while (filteredPredictions.Count < maxPredictions && (predictions = _predictor.Predict(scaleFactor * maxPredictions)).Count > previousPredictions.Count) // stop as soon as the decorated predictor cannot find anything new
      {
        // A prediction passes if it adds at least the minimum number of characters beyond the
        // typed prefix, or if it does not extend that prefix at all, as with spelling corrections.
        // For example, with prefix "hel" and a minimum of 2, "hello" passes and "help" is dropped.
        filteredPredictions = predictions.Where(x => x.Item.Length - prefix.Length >= _minDistanceRequired || !x.Item.StartsWith(prefix)).ToList();

        // StartsWith here is culture-sensitive and case-sensitive.
        previousPredictions = predictions;
        scaleFactor++;
      }
      
      // If the loop never runs, because maxPredictions is zero or the first result is empty, the
      // result is empty.
      return filteredPredictions
        .Take(maxPredictions)
        .ToList();
    }
    #endregion
  }
}
