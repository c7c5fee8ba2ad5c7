using System;

namespace Caffeine.Model
{
    /// <summary>
    /// Manages a single value type property within a <see cref="ViewModel">viewmodel</see>.
    /// </summary>
    [Serializable]
    internal sealed class ValueTypeProperty<T> : ViewModelProperty<T> where T : struct, IEquatable<T> {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueTypeProperty&lt;T&gt;"/> class.
        /// </summary>
        public ValueTypeProperty(ViewModel parent, string name) : base(parent, name) { }

        /// <summary>
        /// Uses IEquatable&lt;T&gt;.Equals, which avoids boxing for value types.
        /// </summary>
        protected override bool OnCompareValues(T currentValue, T newValue) {
            return currentValue.Equals(newValue);
        }
    }
}
