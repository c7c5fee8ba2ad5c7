using System;

namespace Caffeine.Model
{
    /// <summary>
    /// Indicates the committed state of a
    /// <see cref="ViewModel">ViewModel</see>
    /// property.
    /// </summary>
    [Flags]
    public enum ViewModelPropertyState
    {
        /// <summary>
        /// The property or its value have been updated. No explicit commit has been performed.
        /// </summary>
        Dirty = 0x01,

        /// <summary>
        /// No updates have been made to the property or its value. This is either the default
        /// state of the property, or is the value after the Commit() has been performed.
        /// </summary>
        Committed = 0x02
    }
}
