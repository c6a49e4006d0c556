using System;
using System.Collections.Generic;
using System.Linq;
using Bravofen.WordPrediction.Framework;
using Bravofen.WordPrediction.NGrams;

namespace Bravofen.WordPrediction.Predictors
{
  /// <summary>
  /// Represents a back-offed NGram-based predictor that can learn NGrams of words.
  /// </summary>
  /// <remarks>
  /// The idea is based upon the <see href="http://www.kn.e-technik.tu-dortmund.de/lit/pr/1998_VocableSchimanskiMaasFin.pdf">Voice Operating System Deutsch 2.0 VOSDE 2.0</see>.
  /// </remarks>
  public class NGramPredictor : IPredictor<string>
  {
    private PredictionContext _context;
    private ILanguageModel<NGram> _languageModel;
    private ILanguageModelBuilder<NGram> _languageModelBuilder;
    private IProbabilityProvider<NGram> _probabilityProvider;

    #region IPredictor<string> implementation
    /// <summary>
    /// Gets a value indicating whether the prediction engine can learn.
    /// </summary>
    public bool CanLearn
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Creates a new instance of an <see cref="NGramPredictor"/> instance.
    /// </summary>
    /// <param name="context">The context that is to be used by the predictor.</param>
    /// <param name="languageModel">The language model to use.</param>
    /// <param name="probabilityProvider">The probability provider to use.</param>
    /// <exception cref="ArgumentNullException">One or more of the given parameters are <code>null</code>.</exception>
    public NGramPredictor(PredictionContext context, NGramLanguageModel languageModel, IProbabilityProvider<NGram> probabilityProvider)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }
      if (languageModel == null)
      {
        throw new ArgumentNullException("languageModel");
      }
      if (probabilityProvider == null)
      {
        throw new ArgumentNullException("probabilityProvider");
      }

      _context = context;
      _languageModel = languageModel;
      _probabilityProvider = probabilityProvider;
      _languageModelBuilder = new NGramLanguageModelBuilder(languageModel, context.Culture, fileEncoding: null, lowerCaseMode: context.LowerCaseMode, overwriteOnPopulate: false, wordSeparators: context.WordSeparators, sentenceSeparators: context.SentenceSeparators);
    }

    /// <summary>
    /// Predicts the most probable items given the context.
    /// </summary>
    /// <param name="maxPredictions">The maximum number of predictions to produce. The actually produced number of predictions depends on the predictor in use.</param>
    /// <returns></returns>
    public IList<Prediction<string>> Predict(int maxPredictions)
    {
      // At most MaxCardinality - 1 complete words are taken, leaving room for the predicted word
      // in the n-gram.
      string[] completeWords = _context.GetLastCompleteWords(_languageModel.MaxCardinality - 1);
      string incompleteWord = _context.LastIncompleteWord;

      // There is nothing to predict without both a context and a started word; a zero or negative
      // maximum also returns empty.
      if ((completeWords.Length == 0 && incompleteWord == string.Empty) || maxPredictions <= 0)
      {
        return new List<Prediction<string>>();
      }

      IEnumerable<string> candidates = GetCandidates(completeWords, incompleteWord, maxPredictions);

      List<Prediction<string>> predictions = new List<Prediction<string>>(maxPredictions);
      foreach (string candidate in candidates)
      {
        // Each candidate is scored as the full context plus that candidate, so the probability
        // provider applies backoff itself.
        NGram nGram = new NGram(completeWords.Concat(new string[] { candidate }).ToArray());
        nGram = _languageModel.GetEntity(nGram);

        predictions.Add(new Prediction<string>(nGram.Word, _probabilityProvider.GetProbability(nGram)));
      }

      // Unlike the other predictors, no Take is applied here; the count is limited by
      // GetCandidates instead.
      return predictions
        .OrderByDescending(x => x.Probability)
        .Where(x => x.Probability > 0)
        .ToList();
    }

    /// <summary>
    /// Learns from the given text.
    /// </summary>
    /// <param name="text">The text to learn from.</param>
    /// <exception cref="ArgumentNullException">The given item was <code>null</code>.</exception>
    public void Learn(string text)
    {
      if (text == null)
      {
        throw new ArgumentNullException("text");
      }

      // The text is tokenized from the end, and the last MaxCardinality words are taken and
      // restored to reading order, so each call learns only the trailing n-gram of the text.
      IEnumerable<string> words = Tokenizer.ReverseTokenize(text, _context.WordSeparators, _context.SentenceSeparators, _context.Culture, _context.LowerCaseMode, StringSplitOptions.RemoveEmptyEntries)
        .Take(_languageModel.MaxCardinality)
        .Reverse();

      if (words.Any())
      {
        NGram nGram = new NGram(words.ToArray());
        _languageModelBuilder.IncrementOccurrence(nGram);
      }
    }
    #endregion

    internal IEnumerable<string> GetCandidates(string[] prefix, string wordFilter, int maxCount)
    {
      if (prefix == null)
      {
        throw new ArgumentNullException("prefix");
      }
      if (wordFilter == null)
      {
        throw new ArgumentNullException("filter");
      }
      if (maxCount < 0)
      {
        throw new ArgumentOutOfRangeException("maxCount", maxCount, "Value was less than zero.");
      }

      HashSet<string> candidates = new HashSet<string>();

      // traverse all prefixes
      // start with the bigger prefix and minimize the number of words to fill in
      // try to get the maximum number of words per prefix resulting in an order of descending probability
      NGram ngram = new NGram(prefix.Concat(new string[] { "anyWord" }).ToArray()); 
      // The loop backs off from the full prefix to shorter ones until maxCount distinct words are
      // collected, so longer-context matches fill the list first.
      for (int cardinality = prefix.Length + 1; cardinality > 0 && candidates.Count < maxCount; cardinality--)
      {
        // Each query is capped at maxCount, but words already collected at longer contexts are
        // skipped, so a shorter context may add fewer new words.
        foreach (NGram entity in _languageModel.GetEntitiesWithSameBase(ngram, wordFilter, SortOrder.Descending).Take(maxCount))
        {
          if (candidates.Count < maxCount && !candidates.Contains(entity.Word))
          {
            candidates.Add(entity.Word);
          }
        }

        // trim prefix by one word
        ngram = NGram.TrimPrefix(ngram, 1);
      }
      
      return candidates;
    }
  }
}
