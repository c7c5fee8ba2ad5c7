namespace Caffeine.Model {
    /// <summary>
    /// Manages a single value property of a <see cref="ViewModel">viewmodel</see>.
    /// </summary>
    internal interface IViewModelProperty : ICommittableProperty {
        /// <summary>
        /// Gets the value of this property.
        /// </summary>
        object Value { get; }

        /// <summary>
        /// Gets the committed value of this property.
        /// </summary>
        object CommittedValue { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is invalid.
        /// A property is considered invalid if it failed its most recent validation check.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is invalid, otherwise<c>false</c>.
        /// </value>
        bool IsInvalid { get; }

        /// <summary>
        /// Gets a list of any current validation errors.
        /// </summary>
        /// <remarks>The values in this list are only valid if <see cref="IsInvalid"/> returns <c>true</c>.</remarks>
        string[] ValidationErrors { get; }

        /// <summary>
        /// Runs validation and updates IsInvalid and ValidationErrors. Read ValidationErrors only
        /// when IsInvalid is true.
        /// </summary>
        void Validate();
    }
}
