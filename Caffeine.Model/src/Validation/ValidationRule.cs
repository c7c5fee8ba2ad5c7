using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Caffeine.Model.Validation
{
    /// <summary>
    /// Validation can be performed by more than just a function, for cases when the 
    /// validation function requires formatting.
    /// Each rule can indicate a formatter string which can be showned in the event that
    /// an error occurres, the parameters to the validation function will be fed to
    /// the formatter string if specified.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification="This is because the validaion method must have the property available in order execute any validation method.")]
    internal abstract class ValidationRule<T>
    {
        private readonly bool _ignoreCommitted;
        private readonly Func<T, ViewModelProperty<T>, List<string>, bool> _validationMethod;

        protected abstract bool OnValidate(T value, ViewModelProperty<T> property, List<string> errors);

        public ValidationRule(bool ignoreCommitted)
        {
            _ignoreCommitted = ignoreCommitted;
            // The wrapping lambda is built once, so ValidationMethod always applies the
            // IgnoreCommitted filter before OnValidate runs.
            _validationMethod = (value, property, errors) =>
            {
                var isValid = true;

                // When committed values are ignored, a property that is not dirty always passes
                // and adds no errors.
                if (IgnoreCommitted)
                {
                    // uncommitted rules are validation on dirty properties only
                    if (property.IsDirty)
                    {
                        isValid = OnValidate(value, property, errors);
                    }
                }
                else
                {
                    isValid = OnValidate(value, property, errors);
                }

                return isValid;
            };
        }

        public bool IgnoreCommitted
        {
            get
            {
                return _ignoreCommitted;
            }
        }

        public Func<T, ViewModelProperty<T>, List<string>, bool> ValidationMethod
        {
            get
            {
                return _validationMethod;
            }
        }
    }
}
