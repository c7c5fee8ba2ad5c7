using System;
using System.Linq;

namespace Caffeine.Model
{
    /// <summary>
    /// All properties that have a nullable on them belong to the <see cref="NullableValueTypeProperty&lt;T&gt;"/> derived from.
    /// </summary>
    /// <typeparam name="T">The underlying type of the nullable.</typeparam>
    [Serializable]
    internal sealed class NullableValueTypeProperty<T> : ViewModelProperty<T?> where T : struct, IEquatable<T>
    {
        public NullableValueTypeProperty(ViewModel parent, string name) : base(parent, name)
        {
        }

        /// <summary>
        /// Two nulls are equal and a null never equals a value; two values are compared with
        /// IEquatable so the underlying struct is not boxed.
        /// </summary>
        protected override bool OnCompareValues(T? currentValue, T? newValue)
        {
            bool result = false;
            if (currentValue.HasValue && newValue.HasValue)
            {
                result = currentValue.Value.Equals(newValue.Value);
            }
            else
            {
                result = !currentValue.HasValue && !newValue.HasValue;
            }

            return result;
        }
    }    
}
