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
                    if(this.Value != null)
                    {
                        // Detaching the old child first withdraws its votes from this view model
                        // before the new child is linked.
                        this.Value.Parent = null;
                    }

                    // Set before the parent check, so if the new child already has a parent the
                    // exception is thrown after it is stored as the value but before it is linked.
                    base.Value = value;

                    if(this.Value != null)
                    {
                        if(this.Value.Parent != null)
                        {
                            throw new InvalidOperationException("View model already has a parent");
                        }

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
