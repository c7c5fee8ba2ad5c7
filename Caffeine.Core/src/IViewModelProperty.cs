namespace Caffeine.Core
{
    /// <summary>
    /// Represents a committable view model property that holds a single value and can be validated
    /// </summary>
    internal interface IViewModelProperty : ICommittableProperty
    {
        /// <summary>
        /// The current value
        /// </summary>
        object Value { get; }

        /// <summary>
        /// The committed value
        /// </summary>
        object CommittedValue { get; }

        /// <summary>
        /// Did the property fail its most recent validation?
        /// </summary>
        bool IsInvalid { get; }

        /// <summary>
        /// The validation errors or null if the property is valid
        /// </summary>
        ValidationError[] ValidationErrors { get; }

        /// <summary>
        /// Runs the validation and updates IsInvalid and ValidationErrors
        /// </summary>
        void Validate();
    }
}
