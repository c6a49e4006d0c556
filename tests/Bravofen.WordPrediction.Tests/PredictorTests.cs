/*
 * Trains a small n-gram model from a shared corpus and checks how the probability models,
 * predictors, filter, combiner and text context behave against it. Expected probabilities are
 * exact fractions of the corpus counts, such as 3/12 for "cat" out of 12 counted words. Learning
 * and direct inserts change the model, so tests depend on getting a fresh one.
 */
namespace Bravofen.WordPrediction.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using Bravofen.WordPrediction.Framework;
    using Bravofen.WordPrediction.NGrams;
    using Bravofen.WordPrediction.Predictors;
    using Xunit;

    public class PredictorTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test trains its own model and
        /// the inserts and Learn calls below never leak into other tests.
        /// </summary>
        private readonly NGramLanguageModel _model = Corpus.Train();

        /// <summary>
        /// The predictor and its probability model share the same model, so counts added by Learn
        /// show up in later predictions.
        /// </summary>
        private NGramPredictor NGramPredictor(PredictionContext context)
        {
            return new NGramPredictor(context, _model, new SimpleBackoffProbabilityModel<NGram>(_model));
        }

        private double Probability(IProbabilityProvider<NGram> provider, params string[] words)
        {
            // The probability is asked for the model's stored entity for these words, so it
            // reflects that entity's counts.
            return provider.GetProbability(_model.GetEntity(new NGram(words)));
        }

        [Fact]
        public void SimpleBackoff_GivesRelativeFrequenciesAndBacksOff()
        {
            SimpleBackoffProbabilityModel<NGram> simple = new SimpleBackoffProbabilityModel<NGram>(_model);

            Assert.Equal(3 / 12d, Probability(simple, "cat"), 9);
            Assert.Equal(2 / 3d, Probability(simple, "the", "cat"), 9);
            Assert.Equal(1 / 2d, Probability(simple, "the", "cat", "sat"), 9);
            Assert.Equal(1 / 3d, Probability(simple, "a", "cat", "ran"), 9);
            // "sat cattle" was never seen, so the model backs off to the unigram "cattle" at 1/12.
            Assert.Equal(1 / 12d, Probability(simple, "sat", "cattle"), 9);
            // A word absent from the corpus gets zero, with nothing left to back off to.
            Assert.Equal(0, Probability(simple, "dog"));
        }

        [Fact]
        public void KatzBackoff_DiscountsSeenNGramsAndWeighsTheBackoff()
        {
            KatzBackoffProbabilityModel katz = new KatzBackoffProbabilityModel(_model);

            // Unigrams are not discounted.
            Assert.Equal(3 / 12d, Probability(katz, "cat"), 9);
            // r* = (1 + 1)·N(2)/N(1) = 2·2/3, so P = 4/3 · 1/3.
            Assert.Equal(4 / 9d, Probability(katz, "cat", "ran"), 9);
            // r* = (2 + 1)·N(3)/N(2) = 0.
            Assert.Equal(0, Probability(katz, "the", "cat"), 9);
            // alpha = (1 - 0 - 4/9) / (1 - 3/12 - 1/12) = 5/6, times P(sat) = 2/12.
            Assert.Equal(5 / 36d, Probability(katz, "the", "sat"), 9);
            // A bigram stored with no occurrences was never seen after "the", so alpha stays 5/6.
            _model.Bigrams.Insert(new NGram("the", "ran"));
            Assert.Equal(5 / 36d, Probability(katz, "the", "sat"), 9);
        }

        [Fact]
        public void Predict_CompletesTheWordAndPredictsTheNextLongestContextFirst()
        {
            PredictionContext context = Corpus.Context("The ca");
            NGramPredictor predictor = NGramPredictor(context);
            // Words are lowercased before matching. Completions of "ca" after "the" use the bigram
            // frequency where one exists, so "cat" gets 2/3 and "car" 1/3. "cattle" backs off to
            // its unigram frequency of 1/12.
            Assert.Equal("cat 0.6667, car 0.3333, cattle 0.0833", Corpus.Show(predictor.Predict(10)));

            context.CurrentText = "A cat ";
            // The trailing space makes "cat" complete, so next words are predicted rather than
            // "cat" being completed.
            Assert.Equal("sat 1, ran 0.3333", Corpus.Show(predictor.Predict(2)));
            Assert.Empty(predictor.Predict(0));

            context.CurrentText = string.Empty;
            // With no text there is neither a context nor a prefix, so nothing is offered.
            Assert.Empty(predictor.Predict(10));
        }

        [Fact]
        public void Learn_CountsTheTrailingNGramOfTheText()
        {
            PredictionContext context = Corpus.Context("the d");
            NGramPredictor predictor = NGramPredictor(context);
            Assert.Empty(predictor.Predict(5));

            predictor.Learn("A cat sat. The Dog");

            // Only the trailing "the dog" was counted. It occurs once after "the", which has three
            // occurrences, so "dog" gets 1/3.
            Assert.Equal("dog 0.3333", Corpus.Show(predictor.Predict(5)));
            Assert.Equal(1, Corpus.Frequency(_model, "the", "dog"));
            // The period ends the sentence, so "sat" is not joined to "the dog" in a trigram.
            Assert.Equal(0, Corpus.Frequency(_model, "sat", "the", "dog"));
            // Learning counted one more word, so the total goes from 12 to 13.
            Assert.Equal(13, Corpus.Total(_model));
        }

        [Theory]
        [InlineData("Cat", "cat 0.25")]
        [InlineData("cst", "cat 0.25")]
        [InlineData("czz", "cat 0.25, car 0.0833")]
        [InlineData("qqqqq", "qqqqq 0")]
        public void SpellChecker_SuggestsKnownWordsOneThenTwoEditsAway(string typed, string expected)
        {
            // Suggestions carry unigram probabilities: 0.25 is 3/12 for "cat", not its 2/3 after
            // "the". A word with no known match within two edits is returned unchanged with
            // probability zero.
            Assert.Equal(expected, Corpus.Show(new SpellChecker(Corpus.Context("the " + typed), _model).Predict(5)));
        }

        [Fact]
        public void DistanceFilter_DropsShortCompletionsAndKeepsCorrections()
        {
            PredictionContext context = Corpus.Context("c");
            // "cat" and "car" save two characters only, so the filter asks for more until "cattle" comes.
            Assert.Equal("cattle 0.0833", Corpus.Show(new PredictionDistanceFilter(NGramPredictor(context), context, 3).Predict(1)));
            Assert.Equal("cat 0.25", Corpus.Show(new PredictionDistanceFilter(NGramPredictor(context), context, 2).Predict(1)));

            context.CurrentText = "cst";
            // "cst" to "cat" saves no characters, yet the correction is still returned under a
            // minimum of 5.
            Assert.Equal("cat 0.25", Corpus.Show(new PredictionDistanceFilter(new SpellChecker(context, _model), context, 5).Predict(1)));
        }

        [Fact]
        public void Combiner_KeepsTheHighestProbabilityAndLearnsWhereItCan()
        {
            PredictionContext context = Corpus.Context("the ca");
            MaxProbabilityPredictorCombiner<string> combiner = new MaxProbabilityPredictorCombiner<string>(new IPredictor<string>[] { NGramPredictor(context), new SpellChecker(context, _model) });

            // Each word keeps its highest probability: "cat" takes 0.6667 from the n-gram
            // predictor over the spell checker's 0.25. "a" comes only from the spell checker, one
            // deletion away from "ca".
            Dictionary<string, double> expected = new Dictionary<string, double> { { "cat", 0.6667 }, { "car", 0.3333 }, { "cattle", 0.0833 }, { "a", 0.0833 } };
            Assert.Equal(expected, combiner.Predict(10).ToDictionary(x => x.Item, x => System.Math.Round(x.Probability, 4)));
            Assert.Equal("cat 0.6667", Corpus.Show(combiner.Predict(1)));
            Assert.Empty(new MaxProbabilityPredictorCombiner<string>(new IPredictor<string>[0]).Predict(5));

            Assert.True(combiner.CanLearn);
            combiner.Learn("the dog");
            Assert.Equal(1, Corpus.Frequency(_model, "the", "dog"));
        }

        [Fact]
        public void PredictionContext_ReadsTheWordsOfTheCurrentSentence()
        {
            PredictionContext context = Corpus.Context("Hello there. The Quick bro");
            Assert.True(context.IsLastWordIncomplete);
            Assert.Equal("bro", context.LastIncompleteWord);
            // Words before the period belong to the previous sentence and are left out, even when
            // more are asked for.
            Assert.Equal(new[] { "the", "quick" }, context.GetLastCompleteWords(5));
            Assert.Equal(new[] { "quick" }, context.GetLastCompleteWords(1));

            context.CurrentText = "The cat ";
            Assert.False(context.IsLastWordIncomplete);
            Assert.Equal(string.Empty, context.LastIncompleteWord);
            Assert.Equal(new[] { "the", "cat" }, context.GetLastCompleteWords(5));

            Assert.True(context.IsSeparator('.'));
            Assert.True(context.IsSeparator(' '));
            Assert.False(context.IsSeparator('a'));
            // Tokens come back from the end of the text. Reading stops at the '.' and the double
            // space yields no empty token.
            Assert.Equal(new[] { "d", "c" }, "a b.c  d".ReverseTokenize(new[] { ' ' }, new[] { '.' }));
        }
    }
}
