/*
 * Public factories that build a string, value-type or nullable value-type rule from bounds and
 * messages, and return the rule's validation delegate, which takes the value, its property and an
 * error list and returns whether the value passed. Each shorter overload forwards String.Empty for
 * every message to its fuller overload.
 */
using System;
using System.Collections.Generic;

namespace Caffeine.Model.Validation {
    public static class ValidationHelper {
        /// <summary>
        /// Length bounds are uint, so a negative length cannot be requested.
        /// </summary>
        public static Func<string, ViewModelProperty<string>, List<string>, bool> GetStringValidationMethod(bool ignoreCommitted, bool trimWhiteSpace, uint minLength, uint maxLength) {
            return GetStringValidationMethod(ignoreCommitted, trimWhiteSpace, minLength, maxLength, String.Empty, String.Empty);
        }

        public static Func<string, ViewModelProperty<string>, List<string>, bool> GetStringValidationMethod(bool ignoreCommitted, bool trimWhiteSpace, uint minLength, uint maxLength, string minLengthErrorFormatString, string maxLengthErrorFormatString) {
            StringValidationRule rule = new StringValidationRule(ignoreCommitted, trimWhiteSpace, minLength, maxLength,
                                                                 minLengthErrorFormatString, maxLengthErrorFormatString);
            return rule.ValidationMethod;
        }

        public static Func<T, ViewModelProperty<T>, List<string>, bool> GetValueTypeValidationMethod<T>(bool ignoreCommitted, T minValue, T maxValue) where T : struct {
            return GetValueTypeValidationMethod(ignoreCommitted, minValue, maxValue, String.Empty, String.Empty);
        }

        public static Func<T, ViewModelProperty<T>, List<string>, bool> GetValueTypeValidationMethod<T>(bool ignoreCommitted, T minValue, T maxValue, string minValueErrorFormatString, string maxValueErrorFormatString) where T : struct {
            // Passes false as the rule's last argument, where the nullable rule's constructor
            // passes true to the same base constructor.
            ValueTypeValidationRule<T> rule = new ValueTypeValidationRule<T>(ignoreCommitted, minValue, maxValue, minValueErrorFormatString, maxValueErrorFormatString, false);
            return rule.ValidationMethod;
        }

        public static Func<Nullable<T>, ViewModelProperty<Nullable<T>>, List<string>, bool> GetNullableValueTypeValidationMethod<T>(bool ignoreCommitted, bool nullIsValid, T minValue, T maxValue) where T : struct {
            // Three empty messages are forwarded; the nullable rule turns the empty null message
            // into "Cannot be null".
            return GetNullableValueTypeValidationMethod(ignoreCommitted, nullIsValid, minValue, maxValue,
                                                        String.Empty, String.Empty, String.Empty);
        }

        public static Func<Nullable<T>, ViewModelProperty<Nullable<T>>, List<string>, bool> GetNullableValueTypeValidationMethod<T>(bool ignoreCommitted, bool nullIsValid, T minValue, T maxValue, string minValueErrorFormatString, string maxValueErrorFormatString, string nullErrorString) where T : struct {
            // The rule object is local, so the returned delegate is the caller's only handle on
            // it.
            NullableValueTypeValidationRule<T> rule = new NullableValueTypeValidationRule<T>(ignoreCommitted, nullIsValid, minValue, maxValue, minValueErrorFormatString, maxValueErrorFormatString, nullErrorString);
            return rule.ValidationMethod;
        }
    }
}
