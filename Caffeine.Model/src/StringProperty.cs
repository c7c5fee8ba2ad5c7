/*
 * Backs a string view-model property that starts as an empty string and treats two values as
 * unchanged when they match case-sensitively.
 */
using System;

using Caffeine.Model.Validation;

namespace Caffeine.Model
{
    [Serializable]
    internal sealed class StringProperty : ViewModelProperty<string>
    {
        public StringProperty(ViewModel parent, string name)
            : base(parent, name)
        {
        }

        #region Protected Methods

        protected override string GetDefaultValue()
        {
            return String.Empty;
        }

        protected override bool OnCompareValues(string currentValue, string newValue)
        {
            // Two nulls match by reference, but null against "" compares unequal, so they count as
            // different.
            return (Object.ReferenceEquals(currentValue, newValue) || String.Compare(currentValue, newValue, false) == 0);
        }

        #endregion
    }
}
