namespace Bravofen.WordPrediction.NGrams {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Collections;
	using System.Globalization;
	using System.Threading;
	using Bravofen.WordPrediction.Framework;

	/// <summary>
	/// This class allows populating <see cref="NGramLanguageModel"/> objects
	/// with <see cref="NGram"/> multiple n-grams from a given source.
	/// </summary>
	public class NGramLanguageModelBuilder : ILanguageModelBuilder<NGram> {
		private NGramLanguageModel _languageModel;
		private NGramParser _parser;

		/// <summary>
		/// Encoding passed to the parser for every source file.
		/// </summary>
		public Encoding FileEncoding { get; set; }

		/// <summary>
		/// When true, each cardinality's table is cleared and replaced by the parsed n-grams
		/// instead of adding frequencies.
		/// </summary>
		public bool OverwriteOnPopulate { get; set; }


		/// <summary>
		/// Creates an instance of <see cref="NGramLanguageModelBuilder"/> for
		/// the specified <paramref name="languageModel" />.
		/// </summary>
		/// <param name="languageModel">
		/// The <see cref="NGramLanguageModel"/> to work on.
		/// </param>
		/// <param name="culture">
		/// The culture used for parsing text.
		/// </param>
		/// <param name="fileEncoding">
		/// The Encoding to use for reading files.
		/// </param>
		/// <param name="lowerCaseMode">
		/// Whether or not to convert all characters to lower case.
		/// </param>
		/// <param name="overwriteOnPopulate">
		/// Whether to overwrite existing entries when populating the
		/// language model from a training corpus.
		/// </param>
		/// <param name="wordSeparators">
		/// Any characters that shall be used as inter-word separators.
		/// </param>
		/// <param name="sentenceSeparators">
		/// Any characters that shall be used as sentence delimiters.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="languageModel"/> is <c>null</c>.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="culture"/> is <c>null</c>.
		/// </exception>
		public NGramLanguageModelBuilder(NGramLanguageModel languageModel, CultureInfo culture, Encoding fileEncoding, bool lowerCaseMode, bool overwriteOnPopulate, char[] wordSeparators = null, char[] sentenceSeparators = null) {
			if (languageModel == null) {
				throw new ArgumentNullException("languageModel");
			}
			if (culture == null) {
				throw new ArgumentNullException("culture");
			}
			_parser = new NGramParser(culture, lowerCaseMode, wordSeparators, sentenceSeparators);
			this._languageModel = languageModel;
			this.FileEncoding = fileEncoding;
			this.OverwriteOnPopulate = overwriteOnPopulate;
		}

		/// <summary>
		/// Incremements the frequency of occurrences in the language model
		/// for thegiven <see cref="NGram"/> and 
		/// if cardinality is higher than one for it's subordinated cardinality.
		/// </summary>
		/// <example>When cardinality is 4 then th frequency is incremented for 
		/// 4-grams, 3-grams of the 4-gram's prefix reduced by one word, 
		/// 2-grams of the trigram's prefix reduced by another word, and unigrams
		/// of the bigram's prefix.
		/// If the same 4-gram is incremeted again, the occurrence of the 
		/// 3-gram, 2-gram, and unigram are also incremented and so on.</example>
		/// <param name="ngram">
		/// A <see cref="NGram"/> that is to be added or whose frequency 
		/// should be incremented.
		/// </param>
		public void IncrementOccurrence(NGram ngram) {
			if (ngram == null) {
				throw new ArgumentNullException("ngram");
			}
			int cardinality = ngram.GetCardinality();
			// Each call counts a single occurrence, overwriting any frequency the caller set.
			ngram.FrequencyOfOccurrence = 1;
			// Cardinalities without a table are skipped, but still reduced to shorter n-grams
			// below.
			if (_languageModel.NGramRepositories.ContainsKey(cardinality)) {
				IRepository<NGram> ngramRepository = _languageModel.NGramRepositories[cardinality];
				IncrementOccurrence(ngram, ngramRepository);
			}
			if (cardinality > 1) {
				// Recursion reaches the unigram: a trigram also increments its last-two-word
				// bigram and its last word.
				NGram nextLesserNGram = _languageModel.GetReducedCardinalityEntity(ngram);
				IncrementOccurrence(nextLesserNGram);
			}
		}

		/// <summary>
		/// Populates the language model with multiple <see cref="NGram"/> from 
		/// a text source.
		/// </summary>
		/// <param name="text">The source of the n-grams.</param>
		/// <param name="progress">
		/// Provides progress, i.e. a number between 0 and 1, of the tokenizing
		/// process.</param>
		/// <param name="cancellationToken">
		/// Used to cancel the operation.</param>
		/// <exception cref="ArgumentNullException">
		/// <c>text</c> is <c>null</c> (Nothing in Visual Basic).
		/// </exception>
		public void PopulateFromText(string text, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken)) {
			if (text == null) {
				throw new ArgumentNullException("text");
			}

			try {
				// Training mode is set before any insert so counts are recalculated only once, in
				// finally, even after cancellation or failure.
				_languageModel.TrainingMode = true;
				bool overwriteOnPopulate = this.OverwriteOnPopulate;
				int[] cardinalities = this._languageModel.NGramRepositories.Keys.ToArray();
				for (int c = 0; c < cardinalities.Length; c++) {
					// Each cardinality uses an equal share of the range, tokenizing in its first
					// half and storing in its second: with 3 cardinalities, c = 1 and x = 0.5
					// reports 0.417. The lambdas capture this iteration's copy of c, because the
					// reports may run after the loop has moved on.
					int cardinalityIndex = c;
					IProgress<double> tokenizerProgress = progress != null ? new Progress<double>(x => progress.Report(Math.Min((cardinalityIndex + x / 2) / cardinalities.Length, 1))) : null;
					IProgress<double> populationProgress = progress != null ? new Progress<double>(x => progress.Report(Math.Min((cardinalityIndex + (1 + x) / 2) / cardinalities.Length, 1))) : null;
					int cardinality = cardinalities[c];
					// The parser keeps n-grams between calls, so it is reset before each
					// cardinality.
					_parser.Reset();
					_parser.Parse(text, cardinality, tokenizerProgress, cancellationToken);
					cancellationToken.ThrowIfCancellationRequested();
					PopulateNGramRepository(_parser, this._languageModel.NGramRepositories[cardinality], overwriteOnPopulate, populationProgress, cancellationToken);
				}
			}
			finally {
				_languageModel.TrainingMode = false;
			}
		}

		/// <summary>
		/// Populates the language model with multiple <see cref="NGram"/> from 
		/// a file source.
		/// </summary>
		/// <param name="sourceFiles">The file to read the text from.</param>
		/// <param name="progress">
		/// Provides progress, i.e. a number between 0 and 1, of the tokenizing
		/// process.</param>
		/// <param name="cancellationToken">
		/// Used to cancel the operation.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="sourceFiles"/> is <c>null</c>.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="sourceFiles"/> is empty.
		/// </exception>
		public void PopulateFromFile(string[] sourceFiles, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken)) {
			if (sourceFiles == null) {
				throw new ArgumentNullException("sourceFiles");
			}
			if (sourceFiles.Count() == 0) {
				throw new ArgumentException("No files specified for populating the language model.", "sourceFiles");
			}

			try {
				_languageModel.TrainingMode = true;
				Encoding encoding = this.FileEncoding;
				bool overwriteOnPopulate = this.OverwriteOnPopulate;
				int[] cardinalities = this._languageModel.NGramRepositories.Keys.ToArray();
				for (int c = 0; c < cardinalities.Length; c++) {
					// Each cardinality gets an equal share; inside it, parsing all files fills 0
					// to 0.5 and storing fills 0.5 to 1.
					int cardinalityIndex = c;
					IProgress<double> cardinalityProgress = progress != null ? new Progress<double>(x => progress.Report(Math.Min((cardinalityIndex + x) / cardinalities.Length, 1))) : null;
					int cardinality = cardinalities[c];
					// Resetting once per cardinality rather than per file lets n-grams from all
					// files accumulate before storing.
					_parser.Reset();
					for (int i = 0; i < sourceFiles.Length; i++) {
						int fileIndex = i;
						IProgress<double> tokenizerProgress = cardinalityProgress != null ? new Progress<double>(x => cardinalityProgress.Report(Math.Min(0.5 * (fileIndex + x) / sourceFiles.Length, 1))) : null;
						_parser.Parse(sourceFiles[i], encoding, cardinality, tokenizerProgress, cancellationToken);
					}
					IProgress<double> populationProgress = cardinalityProgress != null ? new Progress<double>(x => cardinalityProgress.Report(Math.Min(0.5 + 0.5 * x, 1))) : null;
					PopulateNGramRepository(_parser, _languageModel.NGramRepositories[cardinality], overwriteOnPopulate, populationProgress, cancellationToken);
				}
			}
			finally {
				_languageModel.TrainingMode = false;
			}
		}

		/// <summary>
		/// The generic method internally used by populate methods to persist
		/// parsed n-grams to one of the <see cref="NGramLanguageModel"/>'s
		/// <see cref="IRepository{NGram}"/>s.
		/// </summary>
		/// <param name="parser">
		/// The parser object from which to read the 
		/// <see cref="NGramParser.NGrams"/>.
		/// </param>
		/// <param name="repository">
		/// The repository in which to store the n-grams.
		/// </param>
		/// <param name="overwrite">
		/// Whether or not to overwrite existing n-grams.
		/// </param>
		/// <param name="progress">
		/// Provides progress, i.e. a number between 0 and 1, of the tokenizing
		/// process.</param>
		/// <param name="cancellationToken">
		/// Used to cancel the operation.</param>
		private void PopulateNGramRepository(NGramParser parser, IRepository<NGram> repository, bool overwrite, IProgress<double> progress, CancellationToken cancellationToken) {
			long counter = 0;
			long totalNGrams = parser.NGrams.Count;
			// Reports at most about 1000 times; fewer than 1000 n-grams gives a step of 1.
			long reportFrequency = Math.Max((long)(totalNGrams / 1000d), 1); // Report at most the 1000-th part of the progress
			if (overwrite) {
				// Clearing happens before inserting so the table holds only this corpus.
				repository.ClearAll();
			}
			foreach (NGram ngram in parser.NGrams) {
				if (overwrite) {
					repository.Insert(ngram);
				} else {
					IncrementOccurrence(ngram, repository);
				}

				// For performance we only report progress at the specified
				// frequency.
				if (progress != null && (++counter % reportFrequency == 0)) {
					progress.Report(counter / (double)totalNGrams);
				}
				cancellationToken.ThrowIfCancellationRequested();
			}
		}

		// This method is intentionally private because the operation alone
		// does neither takes into account the counts for unigrams which are
		// stored as the sum of all occurences of words, nor does it update
		// derived counts such as "number of unseen ngrams". That is done 
		// automatically inside the model.
		private void IncrementOccurrence(NGram ngram, IRepository<NGram> repository) {
			// Matches on Prefix and Word; if several rows match, each one is incremented.
			IList<NGram> selectedNGrams = repository.Get(x => x.Prefix == ngram.Prefix && x.Word == ngram.Word).ToList();
			if (selectedNGrams == null || selectedNGrams.Count == 0) {
				repository.Insert(ngram);
			} else {
				// Adds the n-gram's own frequency, so parsed n-grams carrying their count merge in
				// one update.
				for (int j = 0; j < selectedNGrams.Count; j++) {
					// We have to add ngram.FrequencyOfOccurrence not only to support default
					// (i.e. training) mode but also externally specified frequencies for
					// the highest cardinality.
					selectedNGrams[j].FrequencyOfOccurrence += ngram.FrequencyOfOccurrence;
					repository.Update(selectedNGrams[j]);
				}
			}
		}
	}
}
