namespace Bravofen.WordPrediction.Framework
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides predictions for the current word based on the current text.
    /// </summary>
    /// <typeparam name="T">The type of item to predict.</typeparam>
    public interface IPredictor<T>
    {
        /// <summary>
        /// Gets a value indicating whether this instance supports <see cref="Learn"/>.
        /// </summary>
        bool CanLearn { get; }

        /// <summary>
        /// Returns predictions for the next word based on the current text.
        /// </summary>
        /// <param name="maxPredictions">The maximum number of predictions to return. <see cref="string.Empty"/> will be ignored
        /// and not counted as a prediction.</param>
        /// <returns>
        /// Returns up to <paramref name="maxPredictions"/> predictions for the next word sorted from most probable to least probable.
        /// The number of returned entries might be less than <paramref name="maxPredictions"/> if no prediction exists.
        /// </returns>
        /// <exception cref="ArgumentException"><paramref name="maxPredictions"/> is less than or equal to zero.</exception>
        IList<Prediction<T>> Predict(int maxPredictions);

        /// <summary>
        /// Learns a specified item, i.e. the predictions are changed according to the item.
        /// </summary>
        /// <param name="item">The item to learn in the context of the current text.</param>
        /// <exception cref="NotSupportedException"><see cref="CanLearn"/> is <c>false</c>.</exception>
        void Learn(T item);
    }
}
