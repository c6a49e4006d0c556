namespace Bravofen.WordPrediction.Framework
{
    /// <summary>
    /// Defines the types of modifications an <see cref="IRepository{T}"/> supports.
    /// </summary>
    public enum RepositoryModification
    {
        /// <summary>
        /// Indicates that entities have been added to an <see cref="IRepository{T}"/>.
        /// </summary>
        Insertion,

        /// <summary>
        /// Indicates that an entity has been deleted from an <see cref="IRepository{T}"/>.
        /// </summary>
        Deletion,

        /// <summary>
        /// Indicates that an entity has been updated in an <see cref="IRepository{T}"/>.
        /// </summary>
        Update,

        /// <summary>
        /// Indicates that all entities have been deleted from an <see cref="IRepository{T}"/>.
        /// </summary>
        Clear
    }
}
