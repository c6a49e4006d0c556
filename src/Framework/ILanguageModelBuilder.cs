namespace Bravofen.WordPrediction.Framework
{
    using System;
    using System.Threading;

    /// <summary>
    /// Builds or extends <see cref="ILanguageModel{T}"/>s.
    /// </summary>
    /// <typeparam name="T">The type of entities accepted by the <see cref="ILanguageModel{T}"/>.</typeparam>
    public interface ILanguageModelBuilder<T>
    {
        /// <summary>
        /// Increments the number of occurrences of a specified entity by one.
        /// </summary>
        /// <param name="entity">The entity whose number of occurrences to increment.</param>
        void IncrementOccurrence(T entity);

        /// <summary>
        /// Builds or extends the <see cref="ILanguageModel{T}"/> with a specified text.
        /// </summary>
        /// <param name="text">The text to add to the <see cref="ILanguageModel{T}"/>.</param>
        /// <param name="progress">Used to asynchronously report the progress for parsing the words.
        /// Will report values in the range of 0 to 1 with 0 indicating 0% and 1 indicating 100%.
        /// If <c>null</c> no progress will be reported.
        /// </param>
        /// <param name="cancellationToken">A cancellation token that can be used to abort the building process.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="text"/> contains only white space.</exception>
        void PopulateFromText(string text, IProgress<double> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Builds or extends the <see cref="ILanguageModel{T}"/> with specified text files.
        /// </summary>
        /// <param name="sourceFiles">The path to the files containing the text to use to build or extend the model.
        /// The file(s) must use the culture and encoding that were already used to build the model.
        /// </param>
        /// <param name="progress">Used to asynchronously report the progress for parsing the words.
        /// Will report values in the range of 0 to 1 with 0 indicating 0% and 1 indicating 100%.
        /// If <c>null</c> no progress will be reported.
        /// </param>
        /// <param name="cancellationToken">A cancellation token that can be used to abort the building process.</param>
        /// <exception cref="ArgumentNullException"><paramref name="sourceFiles"/> or one of its items is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="sourceFiles"/> contains no items.</exception>
        void PopulateFromFile(string[] sourceFiles, IProgress<double> progress, CancellationToken cancellationToken);
    }
}
