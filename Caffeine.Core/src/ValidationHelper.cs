using System;
using System.Collections.Generic;
using Caffeine.Core.Validation;

namespace Caffeine.Core
{
    /// <summary>
    /// Creates validation methods for view model properties
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Gets a validation method that checks the length of a string
        /// </summary>
        /// <param name="required">Is a value required? A required rule also checks a committed value</param>
        /// <param name="trim">Trim the white space before the length is checked?</param>
        /// <param name="minLength">The minimum length</param>
        /// <param name="maxLength">The maximum length</param>
        /// <param name="minLengthDescription">The minimum length error format string, or empty for the default</param>
        /// <param name="maxLengthDescription">The maximum length error format string, or empty for the default</param>
        /// <returns>The validation method of a new string validation rule</returns>
        public static Func<string, ViewModelProperty<string>, List<ValidationError>, bool> GetStringValidationMethod(bool required, bool trim, uint minLength, uint maxLength, string minLengthDescription, string maxLengthDescription)
        {
            StringValidationRule rule = new StringValidationRule(!required, trim, minLength, maxLength, minLengthDescription, maxLengthDescription);
            return rule.ValidationMethod;
        }
    }
}
