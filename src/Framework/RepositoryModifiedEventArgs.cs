namespace Bravofen.WordPrediction.Framework
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Event data for the <see cref="IRepository{T}.RepositoryModified"/> event.
    /// </summary>
    /// <typeparam name="T">The type of entities contained in the repositorie(s) that has/have been modified.</typeparam>
    public class RepositoryModifiedEventArgs<T> : EventArgs where T : IEntity
    {
        private readonly RepositoryModification _modificationType;

        /// <summary>
        /// This holds the array passed in, so a Clear event carries the caller's null and an
        /// Insertion event exposes the caller's array.
        /// </summary>
        private readonly IEnumerable<T> _modifiedEntities;

        /// <summary>
        /// Gets the type of the <see cref="IRepository{T}"/> modification.
        /// </summary>
        public RepositoryModification ModificationType
        {
            get { return _modificationType; }
        }

        /// <summary>
        /// Gets the entities that have been modified.
        /// </summary>
        /// <remarks>If <see cref="ModificationType"/> is <see cref="RepositoryModification.Clear"/>
        /// this property will return <c>null</c>.</remarks>
        public IEnumerable<T> ModifiedEntities
        {
            get { return _modifiedEntities; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryModifiedEventArgs{T}"/> class.
        /// </summary>
        /// <param name="modificationType">The type of repository modification.</param>
        /// <param name="modifiedEntities">The entities that have been modified.
        /// If <paramref name="modificationType"/> is <see cref="RepositoryModification.Clear"/>
        /// this argument is expected to be <c>null</c>.</param>
        public RepositoryModifiedEventArgs(RepositoryModification modificationType, IEnumerable<T> modifiedEntities)
        {
            // No checks are made here. The pairing of Clear with a null entity list is left to the
            // caller.
            _modificationType = modificationType;
            _modifiedEntities = modifiedEntities;
        }
    }
}
