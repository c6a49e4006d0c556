/*
 * Trains an n-gram language model stored at the first argument from the corpus file in the second.
 * It then prints up to ten predictions for the text in the third argument, one per line, as the
 * item and its probability to four decimals separated by a tab.
 */
namespace Bravofen.WordPrediction.Examples
{
    using System;
    using System.Globalization;
    using System.Text;
    using Bravofen.WordPrediction.Framework;
    using Bravofen.WordPrediction.NGrams;
    using Bravofen.WordPrediction.Predictors;

    /// <summary>
    /// Trains a model from a corpus file and prints the words predicted for the text typed so far.
    /// Usage: Predict &lt;model file&gt; &lt;corpus file&gt; "&lt;text typed so far&gt;"
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: Predict <model file> <corpus file> \"<text typed so far>\"");
                return 1;
            }

            CultureInfo culture = CultureInfo.InvariantCulture;
            // An existing model file keeps its counts, so each run adds the corpus on top of them,
            // as ModelTests shows for reopening and for populating twice.
            NGramLanguageModel model = new NGramLanguageModel(args[0]);
            new NGramLanguageModelBuilder(model, culture, Encoding.UTF8, true, false).PopulateFromFile(new[] { args[1] });

            PredictionContext context = new PredictionContext(culture, true) { CurrentText = args[2] };
            // The n-gram predictor, whose probabilities back off through the same model, and the
            // spell checker feed the max-probability combiner, and the distance filter wraps the
            // result. All of them read the typed text from the one context.
            IPredictor<string> predictor = new PredictionDistanceFilter(
                new MaxProbabilityPredictorCombiner<string>(new IPredictor<string>[]
                {
                    new NGramPredictor(context, model, new SimpleBackoffProbabilityModel<NGram>(model)),
                    new SpellChecker(context, model)
                }),
                context,
                1);

            foreach (Prediction<string> prediction in predictor.Predict(10))
            {
                Console.WriteLine("{0}\t{1:0.0000}", prediction.Item, prediction.Probability);
            }

            return 0;
        }
    }
}
