using System;

namespace Caffeine.Core.ViewModelProperty
{
    /// <summary>
    /// Represents a view model property that is allowed to wrap any underlying type
    /// </summary>
    /// <typeparam name="T">The underlying type</typeparam>
    [Serializable()]
    sealed class UnconstrainedProperty<T> : ViewModelProperty<T>
    {
        #region Constructors

        /// <summary>
        /// Initialises an instance of ViewModelProperty
        /// </summary>
        /// <param name="parent">The view model object that owns this property</param>
        /// <param name="name">The property name. Not null or empty</param>
        /// <param name="behavior">The behavior of this property or null for the default behavior</param>
        public UnconstrainedProperty(ViewModelBase parent, string name, ViewModelPropertyBehavior? behavior)
            : base(parent, name, behavior)
        {
        }

        #endregion Constructors
        #region Protected Methods

        /// <summary>
        /// Compares objects/object references
        /// </summary>
        /// <param name="currentValue">The current value</param>
        /// <param name="newValue">The new value</param>
        /// <returns>Returns true if the references and/or Equals test is successful</returns>
        protected override bool OnCompareValues(T currentValue, T newValue)
        {
            // The reference check makes two nulls equal, and null never equals a non-null value.
            // Otherwise the current value's Equals decides, so two distinct strings "ab" compare
            // equal. Value types always reach Equals, because their boxed copies are never the
            // same reference.
            return object.ReferenceEquals(currentValue, newValue) || 
                ((currentValue != null) && (newValue != null) && (currentValue.Equals(newValue) == true));
        }

        #endregion Protected Methods
    }
}
