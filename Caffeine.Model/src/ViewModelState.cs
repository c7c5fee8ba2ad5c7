using System;

namespace Caffeine.Model
{
    /// <summary>
    /// Indicates the committed state of a <see cref="ViewModel">ViewModel</see> instance.
    /// </summary>
    [Flags]
    public enum ViewModelState
    {
        /// <summary>
        /// The ViewModel instance has been committed. 
        /// This is the normal state of a committed ViewModel instance.
        /// </summary>
        Committed = 0x01,
        /// <summary>
        /// The ViewModel instance was removed from it's collection and not committed. 
        /// The data returned by this instance is uncommitted.
        /// </summary>
        Removed = 0x02,
        /// <summary>
        /// The ViewModel instance was added to it's collection and not committed. 
        /// The data returned by this instance is uncommitted.
        /// </summary>
        Added = 0x04
    }
}
