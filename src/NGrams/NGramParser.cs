namespace Bravofen.WordPrediction.NGrams
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Linq;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Extracts <see cref="NGram"/>s from text.
    /// </summary>
    internal class NGramParser
    {
        /// <summary>
        /// The word and sentence defaults are kept identical to those in PredictionContext, so that
        /// text parsed for counting splits the same way as the text typed at prediction time.
        /// </summary>
        public const string DefaultWordSeparators = " \r\n\0\t\u000B\u000C1234567890'-";        
        /// <summary>
        /// Comma, period and brackets end a sentence here, so an n-gram never spans a clause break
        /// such as "yes, please".
        /// </summary>
        public const string DefaultSentenceSeparators = "^!\"$%&/{([)]=}?\\`@+*~#<>|,;.:_";

        /// <summary>
        /// Key and value are the same instance, so a lookup with a freshly built NGram returns the
        /// stored object whose count is then incremented.
        /// </summary>
        private IDictionary<NGram, NGram> _ngrams;

        private CultureInfo _culture;

        private bool _lowerCaseMode;

        /// <summary>
        /// Gets or sets the sequence of characters that separate words from each other.
        /// </summary>
        public char[] WordSeparators { get; set; }

        /// <summary>
        /// Gets or sets the sequence of characters that separate sentences from each other.
        /// </summary>
        public char[] SentenceSeparators { get; set; }

        /// <summary>
        /// Gets a collection with all <see cref="NGram"/>s found in the analyzed text(s).
        /// </summary>
        public ICollection<NGram> NGrams
        {
            get { return _ngrams.Values; }
        }

        /// <summary>
        /// Gets the culture used to parse the text(s).
        /// </summary>
        public CultureInfo Culture
        {
            get { return _culture; }
        }

        /// <summary>
        /// Gets a value indicating whether the parsed texts have been converted to lower case.
        /// </summary>
        public bool LowerCaseMode
        {
            get { return _lowerCaseMode; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NGramParser"/> class.
        /// </summary>
        /// <param name="culture">The culture used to parse the text(s).</param>
        /// <param name="lowerCaseMode">If <c>true</c> the parsed texts will be converted to lower case. If <c>false</c> the case of the parsed texts is preserved.</param>
        /// <param name="wordSeparators">The separator characters that split text into words. If <c>null</c> a default set of separators will be used.</param>
        /// <param name="sentenceSeparators">The separator characters that split text into sentences. If <c>null</c> a default set of separators will be used.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="culture"/> is <c>null</c>.</exception>
        public NGramParser(CultureInfo culture, bool lowerCaseMode = true, char[] wordSeparators = null, char[] sentenceSeparators = null)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            if (wordSeparators == null)
            {
                wordSeparators = DefaultWordSeparators.ToCharArray();
            }

            if (sentenceSeparators == null)
            {
                sentenceSeparators = DefaultSentenceSeparators.ToCharArray();
            }

            _culture = culture;
            _lowerCaseMode = lowerCaseMode;

            // Equality follows the culture and, in lower-case mode, ignores case, so "The" and
            // "the" count as one n-gram even if a word escaped lowering.
            _ngrams = new Dictionary<NGram, NGram>(new NGramEqualityComparer(StringComparer.Create(culture, lowerCaseMode)));

            // The separator arrays are used as given, not copied, so a caller that changes an
            // array afterwards changes how later calls to Parse split text.
            WordSeparators = wordSeparators;
            SentenceSeparators = sentenceSeparators;
        }

        /// <summary>
        /// Resets all parsed text and occurrences of words.
        /// </summary>
        public void Reset()
        {
            _ngrams.Clear();
        }

        /// <summary>
        /// Extracts all <see cref="NGram"/>s from text found in a file. The extracted <see cref="NGram"/>s can be retrieved
        /// afterwards by using the <see cref="NGrams"/> property.
        /// </summary>
        /// <param name="path">The path to the file containing the text.</param>
        /// <param name="encoding">The encoding to use when reading the file. If <c>null</c> an encoding detection heuristic will be used.</param>
        /// <param name="cardinality">The cardinality (i.e. the number of words combined to form an phrase or <see cref="NGram"/>) of parsed words. Must be greater than zero.</param>
        /// <param name="progress">Used to asynchronously report the progress for parsing the words.
        /// Will report values in the range of 0 to 1 with 0 indicating 0% and 1 indicating 100%.
        /// If <c>null</c> no progress will be reported.
        /// </param>
        /// <param name="cancellationToken">A cancellation token that can be used to abort the parsing.</param>
        /// <exception cref="ArgumentException">Parameter <paramref name="cardinality"/> is less than or equal to zero or
        /// parameter <paramref name="path"/> is <c>null</c> or <see cref="string.Empty"/>.</exception>
        /// <exception cref="FileNotFoundException">Could not find specified file.</exception>
        public void Parse(string path, Encoding encoding, int cardinality, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The whole file is mapped and read into one string before parsing, so memory use
            // grows with file size. A file that is missing or empty fails here or in the text
            // overload.
            using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(path, FileMode.Open, null, 0, MemoryMappedFileAccess.Read))
            using (Stream stream = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            using (StreamReader reader = (encoding == null) ? new StreamReader(stream, true) : new StreamReader(stream, encoding))
            {
                this.Parse(reader.ReadToEnd(), cardinality, progress, cancellationToken);
            }
        }

        /// <summary>
        /// Extracts all <see cref="NGram"/>s from specified text. The extracted <see cref="NGram"/>s can be retrieved
        /// afterwards by using the <see cref="NGrams"/> property.
        /// </summary>
        /// <param name="text">The text from which to extract the <see cref="NGram"/>s.</param>
        /// <param name="cardinality">The cardinality (i.e. the number of words combined to form an phrase or <see cref="NGram"/>) of parsed words. Must be greater than zero.</param>
        /// <param name="progress">Used to asynchronously report the progress for parsing the words.
        /// Will report values in the range of 0 to 1 with 0 indicating 0% and 1 indicating 100%.
        /// If <c>null</c> no progress will be reported.
        /// </param>
        /// <param name="cancellationToken">A cancellation token that can be used to abort the parsing.</param>
        /// <exception cref="ArgumentException">Parameter <paramref name="cardinality"/> is less than or equal to zero or
        /// parameter <paramref name="text"/> is <c>null</c> or contains only white space.</exception>
        public void Parse(string text, int cardinality, IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (cardinality <= 0)
            {
                throw new ArgumentException("Parameter must be greater than zero.", "cardinality");
            }

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("No text specified.", "text");
            }

            // This sliding window holds at most cardinality words. It is cleared for each
            // sentence, so no n-gram crosses a sentence boundary.
            LinkedList<string> lastWords = new LinkedList<string>();
            // This buffer is reused for every n-gram, so NGramFactory.Create must not keep a
            // reference to the array.
            string[] wordsInPhrase = new string[cardinality];

            string[] sentences = new[] { text };

            // An empty separator array leaves the whole text as one sentence, because Split with
            // no characters would split on white space instead.
            if (SentenceSeparators.Length > 0)
            {
                // split into sentences
                sentences = text.Split(SentenceSeparators, StringSplitOptions.RemoveEmptyEntries);
            }

            for (long i = 0; i < sentences.Length; i++)
            {
                string[] words = new[] { sentences[i] };
                string word = null;

                lastWords.Clear();

                // The same empty-array rule applies here: an empty set keeps the sentence as a
                // single word.
                if (WordSeparators.Length > 0)
                {
                    // split sentence into words
                    words = sentences[i].Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries);
                }

                for (long j = 0; j < words.Length; j++)
                {
                    word = words[j];

                    if (_lowerCaseMode)
                    {
                        word = word.ToLower(_culture);
                    }

                    // The window fills until it holds cardinality - 1 words. For cardinality 3 and
                    // "a b c d" this yields "a b c" and then "b c d".
                    if (lastWords.Count < (cardinality - 1))
                    {
                        lastWords.AddLast(word);
                    }
                    else
                    {
                        // add last word
                        lastWords.AddLast(word);
                        // After adding the word the window holds exactly cardinality words, so
                        // CopyTo fills the whole buffer.
                        lastWords.CopyTo(wordsInPhrase, 0);

                        NGram ngram = NGramFactory.Create(true, wordsInPhrase);

                        if (!_ngrams.ContainsKey(ngram))
                        {
                            _ngrams[ngram] = ngram;
                        }

                        // Counts add up across calls to Parse until Reset is called.
                        _ngrams[ngram].FrequencyOfOccurrence++;

                        // Dropping the oldest word slides the window forward by one word.
                        lastWords.RemoveFirst();

                        // Cancellation is checked only after an n-gram is counted, so sentences
                        // shorter than cardinality are never interrupted. Counts made before the
                        // cancel stay in the dictionary.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

                if (progress != null)
                {
                    // Progress is reported per sentence, not per character. With 4 sentences it
                    // reports 0.25, 0.5, 0.75 and 1.
                    progress.Report((double)(i + 1) / sentences.Length);
                }
            }
        }
    }
}
