namespace Bravofen.WordPrediction.Framework
{
    /// <summary>
    /// Represents an entity identified by a unique id.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Gets or sets the unique id of the entity.
        /// </summary>
        int Id { get; set; }
    }
}
