namespace Bravofen.WordPrediction.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Methods for extracting tokens from text.
    /// </summary>
    public static class Tokenizer
    {
        /// <summary>
        /// Returns all tokens from a source string in reverse order.
        /// </summary>
        /// <param name="source">The source string whose tokens to return.</param>
        /// <param name="separators">Characters that separate tokens in <paramref name="source"/>.</param>
        /// <param name="terminators">Characters that indicate the end of the source string (ignored if <c>null</c>).</param>
        /// <param name="splitOptions">Specifies whether to include or exclude empty strings from the array.</param>
        /// <returns>The tokens of the source strings.</returns>
        public static IEnumerable<string> ReverseTokenize(this string source, char[] separators, char[] terminators, StringSplitOptions splitOptions = StringSplitOptions.RemoveEmptyEntries)
        {
            // LastIndexOfAny returns -1 when no terminator is present, so after the increment the
            // scan starts at 0. For "ab.cd" it starts at 3 and tokenizes "cd".
            int startIndex = 0;

            if (terminators != null)
            {
                startIndex = source.LastIndexOfAny(terminators);
                startIndex++;
            }

            // The tokens are produced lazily: lower-casing and the skipping of empty entries
            // happen only as the result is enumerated.
            return FastReverse(source.Substring(startIndex).Split(separators), splitOptions);
        }

        /// <summary>
        /// Returns all tokens from a source string in reverse order.
        /// </summary>
        /// <param name="source">The source string whose tokens to return.</param>
        /// <param name="separators">Characters that separate tokens in <paramref name="source"/>.</param>
        /// <param name="terminators">Characters that indicate the end of the source string (ignored if <c>null</c>).</param>
        /// <param name="culture">The culture to use for changing character case.</param>
        /// <param name="toLowerCase">If <c>true</c> all tokens will be converted to lower case. If <c>false</c> the tokens are returned unchanged.</param>
        /// <param name="splitOptions">Specifies whether to include or exclude empty strings from the array.</param>
        /// <returns>
        /// The tokens of the source strings.
        /// </returns>
        public static IEnumerable<string> ReverseTokenize(this string source, char[] separators, char[] terminators, CultureInfo culture, bool toLowerCase, StringSplitOptions splitOptions = StringSplitOptions.RemoveEmptyEntries)
        {
            // This follows the same terminator rule as the overload above.
            int startIndex = 0;

            if (terminators != null)
            {
                startIndex = source.LastIndexOfAny(terminators);
                startIndex++;
            }

            return FastReverse(source.Substring(startIndex).Split(separators), splitOptions, culture, toLowerCase);
        }

        /// <summary>
        /// The list is walked from the end without reversing it in memory. Lower-casing needs a
        /// culture, and the null check runs only when enumeration begins, because this is an
        /// iterator.
        /// </summary>
        public static IEnumerable<string> FastReverse(this IList<string> source, StringSplitOptions splitOptions, CultureInfo culture = null, bool toLowerCase = false)
        {
            if (toLowerCase && culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            // Only RemoveEmptyEntries drops empty entries. Any other option yields empty strings,
            // for example one at the end for trailing separators.
            bool omitEmptyEntries = splitOptions == StringSplitOptions.RemoveEmptyEntries;

            for (int i = source.Count - 1; i >= 0; i--)
            {
                if (omitEmptyEntries && string.IsNullOrEmpty(source[i]))
                {
                    continue;
                }

                if (toLowerCase)
                {
                    yield return source[i].ToLower(culture);
                }
                else
                {
                    yield return source[i];
                }
            }
        }
    }
}
