using System;
using System.Collections.Generic;
using System.Linq;

namespace Caffeine.Core.Validation
{
    /// <summary>
    /// Represents a validation rule that operates on a string
    /// </summary>
    [Serializable()]
    sealed class StringValidationRule : ValidationRule<string>
    {
        #region Attributes

        /// <summary>
        /// Can the string length be trimmed (of whitespace)?
        /// </summary>
        private readonly bool _trimWhiteSpace;

        /// <summary>
        /// The minimum string length
        /// </summary>
        private readonly uint _minLength;

        /// <summary>
        /// The maximum string length
        /// </summary>
        private readonly uint _maxLength;

        /// <summary>
        /// The error message to be used when the minimum length constraint 
        /// is broken
        /// </summary>
        private readonly string _minLengthErrorFormatString;

        /// <summary>
        /// The error message to be used when the maximum length constraint 
        /// is broken
        /// </summary>
        private readonly string _maxLengthErrorFormatString;

        #endregion Attributes
        #region Constructors

        /// <summary>
        /// Initialises an instance of the StringValidationRule
        /// </summary>
        /// <param name="ignoreCommitted">Should we ignore this rule if the view model property is committed?</param>
        /// <param name="trimWhiteSpace">Trim the white space when calculating the string length from either end?</param>
        /// <param name="minLength">The minimum length</param>
        /// <param name="maxLength">The maximum length</param>
        /// <param name="minLengthErrorFormatString">The minimum length error format string.
        /// If empty the default message will work</param>
        /// <param name="maxLengthErrorFormatString">The maximum length error format string.
        /// If empry the default message will work</param>
        public StringValidationRule(bool ignoreCommitted, bool trimWhiteSpace, uint minLength, uint maxLength, string minLengthErrorFormatString, string maxLengthErrorFormatString)
            : base(ignoreCommitted)
        {
            _trimWhiteSpace = trimWhiteSpace;
            _minLength = minLength;
            _maxLength = maxLength;
            // A null or empty format string falls back to a built-in message. Any custom format is
            // given the limit as {0}.
            _minLengthErrorFormatString = string.IsNullOrEmpty(minLengthErrorFormatString) 
                ? "Must be at least {0} character(s)" : minLengthErrorFormatString;
            _maxLengthErrorFormatString = string.IsNullOrEmpty(maxLengthErrorFormatString)
                ? "Cannot have more than {0} character(s)" : maxLengthErrorFormatString;

        }

        #endregion Constructors
        #region Properties

        /// <summary>
        /// Can the available string length be trimmed (of whitespace)?
        /// </summary>
        public bool TrimWhiteSpace { get { return _trimWhiteSpace; } }

        /// <summary>
        /// The minimum string length
        /// </summary>
        public uint MinLength { get { return _minLength; } }

        /// <summary>
        /// The maximum string length
        /// </summary>
        public uint MaxLength { get { return _maxLength; } }

        /// <summary>
        /// The error message to be used when the minimum length constraint 
        /// is broken
        /// </summary>
        private string MinLengthErrorFormatString { get { return _minLengthErrorFormatString; } }

        /// <summary>
        /// The error message to be used when the maximum length constraint 
        /// is broken
        /// </summary>
        private string MaxLengthErrorFormatString { get { return _maxLengthErrorFormatString; } }

        #endregion Properties
        #region Protected Methods

        /// <summary>
        /// Performs validation on the string passed in (to find the string length)
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <param name="property">The view model property holding the value</param>
        /// <param name="errors">A list of validation errors that will be used to update the view model property validation errors (if any)</param>
        /// <returns>Returns true if the rule holds or false if the rule is broken</returns>
        protected override bool OnValidate(string value, ViewModelProperty<string> property, List<ValidationError> errors)
        {
            // Null counts as an empty string. With MinLength 0 a null value passes, and Length is
            // never read on null.
            value = value ?? string.Empty;

            // Trimming happens before both length checks. For example, "  ab " has length 2 with
            // trimming and 5 without.
            if (TrimWhiteSpace == true)
            {
                value = value.Trim();
            }

            bool valid = true;

            // Length is an int and MinLength is a uint, so C# compares them as long. The check
            // holds for any uint limit.
            if (value.Length < MinLength)
            {
                valid = false;
                // The message is formatted with the limit itself; for example, MinLength 3 gives
                // "Must be at least 3 character(s)".
                errors.Add(new ValidationError() { ErrorDescription = string.Format(MinLengthErrorFormatString, MinLength) });
            }

            // This check runs whether or not the minimum check failed. When MinLength is above
            // MaxLength, one value can add both errors.
            if (value.Length > MaxLength)
            {
                valid = false;
                errors.Add(new ValidationError() { ErrorDescription = string.Format(MaxLengthErrorFormatString, MaxLength) });
            }  

            // False if either limit failed. errors then holds one or two entries from this rule.
            return valid;
        }

        #endregion Protected Methods
    }
}
