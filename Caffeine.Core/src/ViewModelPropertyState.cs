/*
 * Bit flags for a property's state; Dirty and Committed can be set together, giving 3.
 */
using System;

namespace Caffeine.Core
{
    [Flags]
    public enum ViewModelPropertyState
    {
        Dirty = 1,
        Committed = 2
    }
}
