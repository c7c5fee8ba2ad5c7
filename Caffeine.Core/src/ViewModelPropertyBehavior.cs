using System;

namespace Caffeine.Core
{
    /// <summary>
    /// The behavior of a view model property. A property gets a behavior only when all of its bits are set
    /// </summary>
    [Flags]
    public enum ViewModelPropertyBehavior
    {
        /// <summary>
        /// The property tracks whether its value differs from its committed value
        /// </summary>
        SignalsIsDirty = 1,

        /// <summary>
        /// The property votes its dirty state to its parent view model
        /// </summary>
        SignalsParentIsDirty = 2,

        /// <summary>
        /// The property runs its validation method
        /// </summary>
        SignalsIsInvalid = 4,

        /// <summary>
        /// The property votes its invalid state to its parent view model
        /// </summary>
        SignalsParentIsInvalid = 8,

        /// <summary>
        /// Reset rolls the property back to its committed value
        /// </summary>
        IsResettable = 16,

        /// <summary>
        /// The value is computed from other (committed) values: it is validated and reports its invalid state to its
        /// parent view model
        /// </summary>
        CopyFromCommitted = SignalsIsInvalid | SignalsParentIsInvalid,

        /// <summary>
        /// The dirty events to the parent view model are suspended: the property tracks its own dirty state only, so
        /// it never makes its parent dirty
        /// </summary>
        SuspendEvents = SignalsIsDirty
    }
}
