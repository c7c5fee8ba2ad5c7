using System;
using System.Linq;

namespace Caffeine.Core.ViewModelProperty
{
    /// <summary>
    /// Represends a view model property that holds a child view model
    /// </summary>
    /// <typeparam name="T">The view model type</typeparam>
    [Serializable()]
    sealed class ViewModelChildProperty<T> : ViewModelProperty<T> where T:ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Initialises an instance of ViewModelProperty
        /// </summary>
        /// <param name="parent">The view model object that owns this property</param>
        /// <param name="name">The property name. Not null or empty</param>
        /// <param name="behavior">The behavior of this property or null for the default behavior</param>
        public ViewModelChildProperty(ViewModelBase parent, string name, ViewModelPropertyBehavior? behavior)
            : base(parent, name, behavior)
        {
        }

        #endregion Constructors
        #region Properties

        /// <summary>
        /// Gets/Sets the value of this view model property - ensures that if the parent view model is transformed or replaced
        /// across the life time of the underlying value, the parent view model is correctly linked and communicated back
        /// to accordingly by validation and dirty events.
        /// </summary>
        public override T Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                //remove our reference from existing child view model
                if (this.Value != value)
                {
                    // A child with a parent is refused before anything changes, so it can belong to
                    // only one view model.
                    if (value != null && value.Parent != null)
                    {
                        throw new InvalidOperationException("View model already has a parent");
                    }

                    if (this.Value != null)
                    {
                        // The old child is detached first, so it no longer refers to this view
                        // model.
                        this.Value.Parent = null;
                    }

                    // The base setter handles dirty state, validation and notification.
                    base.Value = value;

                    //parent ourselves to the new child view model - if any
                    if (this.Value != null)
                    {
                        // The child gets the owning view model as its parent, not this property.
                        this.Value.Parent = this.Parent;
                    }
                }
            }
        }

        #endregion Properties
        #region Protected Methods

        /// <summary>
        /// Compares object references
        /// </summary>
        /// <param name="currentValue">Current reference</param>
        /// <param name="newValue">New reference</param>
        /// <returns>Returns true if the references are the same</returns>
        protected override bool OnCompareValues(T currentValue, T newValue)
        {
            // Reference equality: replacing a child with a distinct but equal instance still
            // counts as a change.
            return object.ReferenceEquals(currentValue, newValue);
        }

        #endregion Protected Methods
    }
}
