using System;
using System.Collections.Generic;
using System.Linq;
using Bravofen.WordPrediction.Framework;
using Bravofen.WordPrediction.NGrams;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Represents a spell checker based on a dictionary, delivering suggested <see cref="Prediction{T}"/>.
  /// </summary>
  /// <remarks>
  /// http://blog.faroo.com/2015/03/19/how-to-write-a-spelling-corrector/
  /// </remarks>
  public class SpellChecker : IPredictor<string>
  {
    private PredictionContext _context;
    private ILanguageModel<NGram> _languageModel;

    #region IPredictor<string> implementation
    /// <summary>
    /// Gets a value indicating whether the prediction engine can learn.
    /// </summary>
    public bool CanLearn
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Creates a new instance of an <see cref="SpellChecker"/> instance.
    /// </summary>
    /// <param name="context">The context that is to be used by the spell checker.</param>
    /// <param name="languageModel">The language model to use.</param>
    /// <exception cref="ArgumentNullException">One or more of the given parameters are <code>null</code>.</exception>
    public SpellChecker(PredictionContext context, ILanguageModel<NGram> languageModel)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }
      if (languageModel == null)
      {
        throw new ArgumentNullException("languageModel");
      }

      _context = context;
      _languageModel = languageModel;
    }

    /// <summary>
    /// Tries to predicts the most probable items given the <see cref="PredictionContext.LastIncompleteWord"/> of the <see cref="PredictionContext"/> if mis-spelled.
    /// </summary>
    /// <param name="maxPredictions">The maximum number of predictions to produce. The actually produced number of predictions depends on the predictor in use.</param>
    /// <returns></returns>
    public IList<Prediction<string>> Predict(int maxPredictions)
    {
      HashSet<string> candidates = new HashSet<string>();
      string word = _context.LastIncompleteWord;

      if (string.IsNullOrEmpty(word) || maxPredictions <= 0)
      {
        return new List<Prediction<string>>();
      }

      // The lookup uses the word as typed, before lowercasing, so the known-word set is whatever
      // the language model returns for that original casing.
      var knownWords = _languageModel.GetEntitiesWithSameBase(new NGram(word), null).ToDictionary(x => x.Word, y => y.FrequencyOfOccurrence); // get all words that are known from the dictionary
      word = word.ToLower(_context.Culture); // we are not interested in keeping the current character case in the dictionary

      // A correctly spelled word is returned alone and no edits are generated, so an exact match
      // always wins over near misses.
      if (knownWords.ContainsKey(word))
      {
        // if the current word exists in the dictionary, it is correctly spelled
        candidates.Add(word);
        return ToPredictions(candidates, knownWords, maxPredictions);
      }

      // remember set of words actually trying to find another word with an edit distance of one 
      IEnumerable<string> firstEdits = GetEdits(word);
      // Edit-distance-one candidates are tried first; distance two is only reached when none of
      // them is known.
      foreach (string candidate in firstEdits)
      {
        if (knownWords.ContainsKey(candidate) && !candidates.Contains(candidate))
        {
          candidates.Add(candidate);
        }
      }

      if (candidates.Count > 0)
      {
        // if one or more words are found, based on an edit distance of one, return those
        return ToPredictions(candidates, knownWords, maxPredictions);
      }

      // if none of the collected words is known so far, try again but with a further edit distance, in this case two
      foreach (var firstEdit in firstEdits)
      {
        var edit = GetEdits(firstEdit);
        foreach (string candidate in edit)
        {
          if (knownWords.ContainsKey(candidate) && !candidates.Contains(candidate))
          {
            candidates.Add(candidate);
          }
        }
      }
      
      if (candidates.Count > 0)
      {
        return ToPredictions(candidates, knownWords, maxPredictions);
      }

      // if the word is completely unknown, we just return it
      return new Prediction<string>[] { new Prediction<string>(word, 0) };
    }

    /// <summary>
    /// Teaches the spell checker.
    /// </summary>
    /// <param name="item">The item to learn.</param>
    public void Learn(string item)
    {
      // Learn always throws; CanLearn is false so combiners skip this predictor.
      throw new InvalidOperationException("The spell checker cannot learn.");
    }
    #endregion

    private IList<Prediction<string>> ToPredictions(ICollection<string> candidates, IDictionary<string, long> knownWords, int maxPredictions)
    {
      if (candidates.Count == 0)
      {
        return new List<Prediction<string>>();
      }

      // The base frequency is taken from the first candidate only, relying on every candidate
      // sharing that base. A zero base gives an infinite or NaN probability rather than an
      // exception, because the division is on doubles.
      long baseFrequency = _languageModel.GetBaseEntityFrequency(_languageModel.CreateEntity(candidates.First())); // all candidates share the same base
      List<Prediction<string>> predictions = new List<Prediction<string>>(candidates.Count);

      foreach (string candidate in candidates)
      {
        double frequency = knownWords.ContainsKey(candidate) ? knownWords[candidate] : 0;
        // E.g. a candidate seen 30 times under a base of 120 gets 0.25.
        predictions.Add(new Prediction<string>(candidate, frequency / baseFrequency));
      }
      
      return predictions
        .OrderByDescending(x => x.Probability)
        .Take(maxPredictions)
        .ToList();
    }

    private IEnumerable<string> GetEdits(string word)
    {
      LinkedList<Tuple<string, string>> splits = new LinkedList<Tuple<string, string>>(); // splits word into two parts
      LinkedList<string> possibleEdits = new LinkedList<string>();
      // There are Length + 1 splits, including an empty prefix and an empty suffix, so inserts at
      // both ends are covered.
      for (int i = 0; i <= word.Length; i++)
      {
        splits.AddLast(Tuple.Create(word.Substring(0, i), word.Substring(i)));
      }

      // generate all edits that are one edit away from this word
      // 1. deletes
      // 2. transposes
      // 3. inserts
      // 4. replaces
      foreach (Tuple<string, string> split in splits)
      {
        string prefix = split.Item1;
        string suffix = split.Item2;

        // delete a character, wherever possible
        if (!string.IsNullOrEmpty(suffix))
        {
          possibleEdits.AddLast(prefix + suffix.Substring(1));
        }

        // transpose two characters, wherever possible
        if (suffix.Length > 1)
        {
          // A transpose needs two characters after the split point, so it is skipped at the last
          // position.
          possibleEdits.AddLast(prefix + suffix[1] + suffix[0] + suffix.Substring(2));
        }

        // insert a character before the current one, and replace the current character, with any character that is not a separator
        for (char alphaNumeric = 'a'; alphaNumeric <= 'z'; alphaNumeric++)
        {
          if (!_context.IsSeparator(alphaNumeric))
          {
            // insert a character
            possibleEdits.AddLast(prefix + alphaNumeric + suffix);

            // replace a character
            if (!string.IsNullOrEmpty(suffix))
            {
              possibleEdits.AddLast(prefix + alphaNumeric + suffix.Substring(1));
            }
          }
        }
      }
      
      // The set removes duplicates, e.g. deleting either letter of a doubled pair gives the same
      // string.
      return new HashSet<string>(possibleEdits);
    }
  }
}
