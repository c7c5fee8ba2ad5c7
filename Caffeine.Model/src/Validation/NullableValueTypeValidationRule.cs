/*
 * Range rule for nullable value types that handles null itself and passes non-null values to the
 * value-type range check.
 */
using System;
using System.Collections.Generic;

namespace Caffeine.Model.Validation {
    internal sealed class NullableValueTypeValidationRule<T> : ValueTypeValidationRule<Nullable<T>> where T : struct {
        private readonly bool _nullIsValid;
        private readonly string _nullErrorString;

        public NullableValueTypeValidationRule(bool ignoreCommitted, bool nullIsValid, T minValue, T maxValue, string minErrorFormatString, string maxErrorFormatString, string nullErrorString) : base(ignoreCommitted, new Nullable<T>(minValue), new Nullable<T>(maxValue), minErrorFormatString, maxErrorFormatString, true) {
            _nullIsValid = nullIsValid;
            // A null or empty message falls back to "Cannot be null", so the short
            // ValidationHelper overload that passes String.Empty still reports a readable error.
            _nullErrorString = String.IsNullOrEmpty(nullErrorString) ? "Cannot be null" : nullErrorString;
        }

        public bool NullIsValid
        {
            get
            {
                return _nullIsValid;
            }
        }

        public string NullErrorString
        {
            get
            {
                return _nullErrorString;
            }
        }

        protected override bool OnValidate(Nullable<T> value, ViewModelProperty<Nullable<T>> property, List<string> errors) {
            bool returnValue = false;

            // Null is accepted only when NullIsValid is set; otherwise NullErrorString is added,
            // e.g. nullIsValid false and no message gives false with "Cannot be null" in errors.
            if (!value.HasValue) {
                returnValue = NullIsValid;

                if (!returnValue)
                    errors.Add(NullErrorString);

            }
            else {
                // Non-null values are unwrapped along with both bounds and checked by the shared
                // static range check, which receives the same errors list.
                returnValue = ValueTypeValidationRule<T>.CheckIsValid<T>(value.Value, MinValue.Value, MaxValue.Value, MinErrorFormatString, MaxErrorFormatString, errors);
            }

            return returnValue;
        }
    }
}
