namespace Bravofen.WordPrediction.Framework
{
    /// <summary>
    /// Defines the ways to sort entities from a <see cref="IDataSource{T}"/>.
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Indicates to sort entities in ascending order.
        /// </summary>
        Ascending,

        /// <summary>
        /// Indicates to sort entities in descending order.
        /// </summary>
        Descending,

        /// <summary>
        /// Indicates that no specific sort order is desired.
        /// </summary>
        None
    }
}
