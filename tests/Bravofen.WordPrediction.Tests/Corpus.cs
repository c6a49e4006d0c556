namespace Bravofen.WordPrediction.Tests
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Bravofen.WordPrediction.Framework;
    using Bravofen.WordPrediction.NGrams;

    /// <summary>
    /// A small corpus whose counts are worked out by hand:
    /// unigrams the 3, cat 3, sat 2, ran 1, a 1, car 1, cattle 1 (12 in all, 7 unique);
    /// bigrams the|cat 2, cat|sat 2, cat|ran 1, a|cat 1, the|car 1 (5 unique);
    /// trigrams the|cat|sat 1, the|cat|ran 1, a|cat|sat 1 (3 unique).
    /// </summary>
    internal static class Corpus
    {
        public const string Text = "The cat sat. The cat ran. A cat sat. The car. Cattle";

        public static NGramLanguageModel Train(string text = Text, string path = NGramLanguageModel.InMemoryDictionaryPath)
        {
            NGramLanguageModel model = new NGramLanguageModel(path);
            Builder(model).PopulateFromText(text);
            return model;
        }

        public static NGramLanguageModelBuilder Builder(NGramLanguageModel model, bool lowerCase = true)
        {
            return new NGramLanguageModelBuilder(model, CultureInfo.InvariantCulture, Encoding.UTF8, lowerCase, false);
        }

        public static long Frequency(NGramLanguageModel model, params string[] words)
        {
            return model.GetEntity(new NGram(words)).FrequencyOfOccurrence;
        }

        /// <summary>
        /// The number of all word occurrences, as the model counts it.
        /// </summary>
        public static long Total(NGramLanguageModel model)
        {
            return model.GetBaseEntityFrequency(new NGram("any"));
        }

        /// <summary>
        /// The number of unseen bigrams, V² less the number of stored bigrams.
        /// </summary>
        public static long UnseenBigrams(NGramLanguageModel model)
        {
            return model.GetNumberOfEntitiesWithSameFrequency(0, new NGram("any", "any"));
        }

        public static PredictionContext Context(string text)
        {
            return new PredictionContext(CultureInfo.InvariantCulture, true) { CurrentText = text };
        }

        public static string Show(IEnumerable<Prediction<string>> predictions)
        {
            return string.Join(", ", predictions.Select(x => x.Item + " " + x.Probability.ToString("0.####", CultureInfo.InvariantCulture)));
        }
    }
}
