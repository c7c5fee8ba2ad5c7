namespace Caffeine.Core
{
    /// <summary>
    /// Represents a view model property that can be committed and reset
    /// </summary>
    public interface ICommittableProperty
    {
        /// <summary>
        /// The view model that this property belongs to
        /// </summary>
        ViewModelBase Parent { get; }

        /// <summary>
        /// The property name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Is this property dirty?
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Makes the current value of this property its committed value
        /// </summary>
        void Commit();

        /// <summary>
        /// Rolls this property back to its committed value
        /// </summary>
        void Reset();
    }
}
