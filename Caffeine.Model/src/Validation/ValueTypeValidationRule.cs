/*
 * Checks a value against an inclusive minimum and maximum, adding one formatted message to the
 * error list for each bound it breaks. The constructor stores the bounds and the two messages,
 * substituting default texts when a message is null or empty. OnValidate, reached through the base
 * rule's validation delegate, hands these to the static CheckIsValid, which compares through
 * IComparable<S>.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Caffeine.Model.Validation
{
    /// <summary>
    /// Validation function for values types (exluding strings).
    /// Use the following general parameters:
    /// DEFAULT - You may leave the default values to ignore validation.
    /// minValue - The minmum number that is allowed.
    /// maxValue - The maximum number that is allowed.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "This validation method can only be applied to VALUE types.")]
    internal class ValueTypeValidationRule<T> : ValidationRule<T>
    {
        private readonly T _minValue;
        private readonly T _maxValue;
        private readonly bool _isNullableType;
        private readonly string _minErrorFormatString;
        private readonly string _maxErrorFormatString;

        internal ValueTypeValidationRule(
            bool ignoreCommitted,
            T minValue,
            T maxValue,
            string minErrorFormatString,
            string maxErrorFormatString,
            bool isNullableType)
            : base(ignoreCommitted)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _isNullableType = isNullableType;
            // The message is a String.Format template whose {0} receives the broken bound, so a
            // minimum of 5 yields "Must be greater than or equal to 5".
            _minErrorFormatString = string.IsNullOrEmpty(minErrorFormatString) ? "Must be greater than or equal to {0}" : minErrorFormatString;
            _maxErrorFormatString = string.IsNullOrEmpty(maxErrorFormatString) ? "Must be less than or equal to {0}" : maxErrorFormatString;
        }

        public T MinValue
        {
            get
            {
                return _minValue;
            }
        }

        public T MaxValue
        {
            get
            {
                return _maxValue;
            }
        }

        public bool IsNullableType
        {
            get
            {
                return _isNullableType;
            }
        }

        public string MinErrorFormatString
        {
            get
            {
                return _minErrorFormatString;
            }
        }

        public string MaxErrorFormatString
        {
            get
            {
                return _maxErrorFormatString;
            }
        }

        /// <summary>
        /// Each bound is tested separately and inclusively: with min 1 and max 10, value 0 adds
        /// only the minimum message and returns false, while 10 passes. If min exceeds max (min 10,
        /// max 1), value 5 breaks both and adds two messages.
        /// </summary>
        public static bool CheckIsValid<S>(S value, S minValue, S maxValue, string minErrorFormatString, string maxErrorFormatString, List<string> errors)
        {
            // all value types impliment IComparable
            var comparable = value as IComparable<S>;
            // The as cast gives null when value is null or its type lacks IComparable<S>, and
            // Debug.Assert runs only in debug builds.
            Debug.Assert(comparable != null, "All value types impliment IComparable. The ValidationHelper class should have forced a value type to be used for T");

            var isMinValid = comparable.CompareTo(minValue) >= 0;
            if (!isMinValid)
            {
                errors.Add(String.Format(minErrorFormatString, minValue));
            }

            var isMaxValid = comparable.CompareTo(maxValue) <= 0;
            if (!isMaxValid)
            {
                errors.Add(String.Format(maxErrorFormatString, maxValue));
            }

            // True only when neither bound failed; errors gains at most two entries per call.
            return (isMinValid && isMaxValid);
        }

        protected override bool OnValidate(T value, ViewModelProperty<T> property, List<string> errors)
        {
            // The property argument is not used here, and the messages passed in were already
            // defaulted by the constructor.
            return CheckIsValid(value, this.MinValue, this.MaxValue, MinErrorFormatString, MaxErrorFormatString, errors);
        }
    }
}
