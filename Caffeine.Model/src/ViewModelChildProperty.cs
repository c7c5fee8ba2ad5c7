using System;
using System.Linq;

namespace Caffeine.Model
{
   /// <summary>
    /// All properties that derived from <see cref="ViewModel"/> belong to the <see cref="ViewModelChildProperty"/> class.
    /// </summary>
    /// <typeparam name="T">The underlying type of this property.</typeparam>
    [Serializable]
    internal sealed class ViewModelChildProperty<T> : ViewModelProperty<T> where T : ViewModel
    {
        public ViewModelChildProperty(ViewModel parent, string name) : base(parent, name)
        {
        }

        public override T Value
        {
            get 
            {
                return base.Value;
            }
            set 
            {
                // Reference comparison; assigning the same instance again does nothing.
                if (this.Value != value)
                {
                    // A new child that already has a parent is refused before anything changes.
                    if(value != null && value.Parent != null)
                    {
                        throw new InvalidOperationException("View model already has a parent");
                    }

                    if(this.Value != null)
                    {
                        // Detaching the old child first withdraws its votes from this view model
                        // before the new child is linked.
                        this.Value.Parent = null;
                    }

                    base.Value = value;

                    if(this.Value != null)
                    {
                        // Linking the child to the owning view model casts its current dirty and
                        // invalid state there.
                        this.Value.Parent = Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Child view models compare by identity, so a different instance with equal contents still
        /// counts as a change.
        /// </summary>
        protected override bool OnCompareValues(T currentValue, T newValue)
        {
            return object.ReferenceEquals(currentValue, newValue);
        }
    }
}
