using System;
using System.Collections.Generic;

namespace Caffeine.Core.Validation
{
    /// <summary>
    /// Abstract class that holds a validation rule that performs a specific validation on a particular view model property
    /// </summary>
    /// <typeparam name="T">The view model property type</typeparam>
    abstract class ValidationRule<T>
    {
        #region Attributes

        /// <summary>
        /// Ignore the rule if the view model property is committed?
        /// </summary>
        private readonly bool _ignoreCommitted;

        /// <summary>
        /// A method that points to the actual validation method used by this rule
        /// </summary>
        private readonly Func<T, ViewModelProperty<T>, List<ValidationError>, bool> _validationMethod;

        #endregion Attributes
        #region Constructors

        /// <summary>
        /// Initialises an instance of ValidationRule
        /// </summary>
        /// <param name="ignoreCommitted">Should we ignore this rule if the view model property is committed?</param>
        public ValidationRule(bool ignoreCommitted)
        {
            // The flag is captured once here. The validation delegate below is also built only
            // once, so every caller of ValidationMethod shares the same handler.
            _ignoreCommitted = ignoreCommitted;
            _validationMethod = (value, property, errors) =>
            {
                // Starts as true, so a rule that is skipped counts as a pass and adds nothing to
                // errors.
                bool valid = true;

                // With IgnoreCommitted set, a property whose value matches its committed value is
                // not dirty and skips OnValidate. A saved value that breaks the rule therefore
                // raises no error until it is edited.
                if (IgnoreCommitted)
                {
                    if (property.IsDirty == true)
                    {
                        valid = OnValidate(value, property, errors);
                    }
                }
                else
                {
                    valid = OnValidate(value, property, errors);
                }

                return valid;
            };
        }

        #endregion Constructors
        #region Properties

        /// <summary>
        /// Should this rule be ignored if the view model property is committed?
        /// </summary>
        public bool IgnoreCommitted { get { return _ignoreCommitted; } }

        /// <summary>
        /// Exposes the validation handler
        /// </summary>
        public Func<T, ViewModelProperty<T>, List<ValidationError>, bool> ValidationMethod { get { return _validationMethod; } }

        #endregion Properties
        #region Protected Methods

        /// <summary>
        /// Abstract method that dervied classes need to implement to perform the appropriate validation
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <param name="property">The view model property holding the value</param>
        /// <param name="errors">A list of validation errors that will be used to update the view model property validation errors (if any)</param>
        /// <returns>Returns true if the test passed or false if it failed</returns>
        protected abstract bool OnValidate(T value, ViewModelProperty<T> property, List<ValidationError> errors);

        #endregion Protected Methods
    }
}
