using System;
using System.Collections.Generic;

using Caffeine.Model.Validation;

namespace Caffeine.Model.Validation
{
    /// <summary>
    /// Validation function for strings.
    /// It could be the case that the string itself represents several different
    /// types of values. For this we must have some general rules.  Thus
    /// the minimum and maximum value rules refer to the length of the string
    /// itself.  Thus use the following general parameters:
    /// DEFAULT - You may leave the default values to ignore validation.
    /// minLength - How long the string must be.
    /// maxLength - How long the string may be.
    /// Additional properties are available to further refine the string such as
    /// trimming the whitespace at the beginning and end of the string.
    /// </summary>
    internal sealed class StringValidationRule : ValidationRule<String>
    {
        private readonly bool _trimWhiteSpace;
        private readonly uint _minLength;
        private readonly uint _maxLength;
        private readonly string _minLengthErrorFormatString;
        private readonly string _maxLengthErrorFormatString;

        /// <summary>
        /// Defaults of zero for both lengths make every non-empty string fail MaxLength, so
        /// "leaving defaults" works only if callers pass their own maximum.
        /// </summary>
        public StringValidationRule(
            bool ignoreCommitted,
            bool trimWhiteSpace,
            uint minLength,
            uint maxLength,
            string minLengthErrorFormatString,
            string maxLengthErrorFormatString)
            : base(ignoreCommitted)
        {
            _trimWhiteSpace = trimWhiteSpace;
            _minLength = minLength;
            _maxLength = maxLength;

            // An empty or null format string falls back to a built-in message; {0} receives the
            // limit.
            _minLengthErrorFormatString = String.IsNullOrEmpty(minLengthErrorFormatString) ? "Must be at least {0} characters" : minLengthErrorFormatString;
            _maxLengthErrorFormatString = String.IsNullOrEmpty(maxLengthErrorFormatString) ? "Cannot have more than {0} characters" : maxLengthErrorFormatString;
        }

        public bool TrimWhiteSpace
        {
            get
            {
                return _trimWhiteSpace;
            }
        }

        public uint MinLength
        {
            get
            {
                return _minLength;
            }
        }

        public uint MaxLength
        {
            get
            {
                return _maxLength;
            }
        }

        protected override bool OnValidate(String value, ViewModelProperty<String> property, List<string> errors)
        {
            // A null value is treated as empty, so with MinLength 0 it passes.
            value = value ?? String.Empty;

            if (TrimWhiteSpace)
            {
                // Trimming affects only the length check; the stored value is not changed.
                value = value.Trim();
            }

            var isValid = true;

            // Both checks run, so if MinLength is greater than MaxLength a value can get two
            // errors.
            if (value.Length < MinLength)
            {
                isValid = false;
                // For example, MinLength 3 and "ab" gives "Must be at least 3 characters".
                errors.Add(String.Format(MinLengthErrorFormatString, MinLength));
            }

            if (value.Length > MaxLength)
            {
                isValid = false;
                errors.Add(String.Format(MaxLengthErrorFormatString, MaxLength));
            }

            return isValid;
        }

        private string MinLengthErrorFormatString
        {
            get
            {
                return _minLengthErrorFormatString;
            }
        }

        private string MaxLengthErrorFormatString
        {
            get
            {
                return _maxLengthErrorFormatString;
            }
        }
    }
}
