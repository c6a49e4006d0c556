namespace Bravofen.WordPrediction.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Represents the state of prediction request.
    /// </summary>
    public class PredictionContext
    {
        /// <summary>
        /// The default separators indicating the end of a word.
        /// </summary>
        public const string DefaultWordSeparators = " \r\n\0\t\u000B\u000C1234567890'-";

        /// <summary>
        /// The default separators indicating the end of a sentence.
        /// </summary>
        public const string DefaultSentenceSeparators = "^!\"$%&/{([)]=}?\\`@+*~#<>|,;.:_";

        private char[] _wordSeparators;

        private char[] _sentenceSeparators;

        private CultureInfo _culture;

        private bool _lowerCaseMode;

        /// <summary>
        /// Gets characters that separate words.
        /// </summary>
        public char[] WordSeparators
        {
            get { return _wordSeparators; }
        }

        /// <summary>
        /// Gets the characters that separate sentences in the text.
        /// </summary>
        public char[] SentenceSeparators
        {
            get { return _sentenceSeparators; }
        }

        /// <summary>
        /// Gets the culture to use for parsing the text.
        /// </summary>
        public CultureInfo Culture
        {
            get { return _culture; }
        }

        /// <summary>
        /// Gets value indicating whether parsed text will be converted to lowercase.
        /// </summary>
        public bool LowerCaseMode
        {
            get { return _lowerCaseMode; }
        }

        /// <summary>
        /// Gets or sets the text so far written by the user.
        /// </summary>
        public string CurrentText { get; set; }

        /// <summary>
        /// Gets a value indicating whether the last word in the <see cref="CurrentText"/> has not been completed yet.
        /// </summary>
        public bool IsLastWordIncomplete
        {
            get
            {
                // An empty text has no word in progress, so callers treat everything as complete.
                if (string.IsNullOrEmpty(this.CurrentText))
                {
                    return false;
                }

                char lastChar = this.CurrentText[this.CurrentText.Length - 1];
                // A trailing separator means the user has finished the last word. For example,
                // "hello " returns false.
                return !this.IsSeparator(lastChar);
            }
        }

        /// <summary>
        /// Gets the last word in the <see cref="CurrentText"/> that is potentially incomplete.
        /// If the last character is a word, sentence separator or if the <see cref="CurrentText"/>
        /// is empty or <c>null</c> <see cref="string.Empty"/> will be returned.
        /// </summary>
        public string LastIncompleteWord
        {
            get
            {
                if (string.IsNullOrEmpty(this.CurrentText))
                {
                    return string.Empty;
                }

                // The scan starts after the last word or sentence separator. Since that leaves at
                // most one token, FirstOrDefault picks the fragment being typed.
                char[] anySeparator = this.SentenceSeparators.Concat(this.WordSeparators).ToArray();
                string lastIncompleteWord = this.CurrentText.ReverseTokenize(this.WordSeparators, anySeparator, _culture, _lowerCaseMode).FirstOrDefault();

                // This is null when the text ends in a separator, because the token after the last
                // separator is then empty and is dropped.
                if (lastIncompleteWord == null)
                {
                    lastIncompleteWord = string.Empty;
                }

                return lastIncompleteWord;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionContext"/> class.
        /// </summary>
        /// <param name="culture">The culture used to parse the text.</param>
        /// <param name="lowerCaseMode">If <c>true</c> the parsed texts will be converted to lower case. If <c>false</c> the case
        /// of the parsed text is preserved.</param>
        /// <param name="wordSeparators">The separator characters that split text into words. If <c>null</c>
        /// a default set of separators will be used.</param>
        /// <param name="sentenceSeparators">The separator characters that split text into sentences. If <c>null</c>
        /// a default set of separators will be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="culture"/> is <c>null</c>.</exception>
        public PredictionContext(CultureInfo culture, bool lowerCaseMode, char[] wordSeparators = null, char[] sentenceSeparators = null)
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
            _wordSeparators = wordSeparators;
            _sentenceSeparators = sentenceSeparators;
        }

        /// <summary>
        /// Gets the last complete words in the <see cref="CurrentText"/> sorted from past to most recent.
        /// </summary>
        /// <param name="count">Specifies the maximum number of words to return.
        /// If there is no last incomplete word the last word in the text is considered to be complete.
        /// </param>
        /// <returns>Up to <paramref name="count"/> words sorted from past to most recent.
        /// The number of returned words might be less than <paramref name="count"/> if the <see cref="CurrentText"/> does not contain enough words.
        /// </returns>
        public string[] GetLastCompleteWords(int count)
        {
            if (string.IsNullOrEmpty(this.CurrentText))
            {
                return new string[0];
            }

            // Only sentence separators act as terminators here, so the words all come from the
            // current sentence, most recent first.
            IEnumerable<string> lastWords = this.CurrentText.ReverseTokenize(this.WordSeparators, this.SentenceSeparators, _culture, _lowerCaseMode);

            if (this.IsLastWordIncomplete)
            {
                // The fragment still being typed is skipped so it is not counted as a finished
                // word.
                lastWords = lastWords.Skip(1);
            }

            lastWords = lastWords.Take(count);

            // Take is applied before Reverse so that the most recent words are kept. With count 2
            // and "a b c " the result is ["b", "c"].
            return lastWords.Reverse().ToArray();
        }

        /// <summary>
        /// Determines whether the specified character is used to separate words or sentences in the text.
        /// </summary>
        /// <param name="c">The character to examine.</param>
        /// <returns>
        /// <c>true</c> if the specified character is a word or sentence separator; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSeparator(char c)
        {
            return this.WordSeparators.Contains(c) || this.SentenceSeparators.Contains(c);
        }
    }
}
