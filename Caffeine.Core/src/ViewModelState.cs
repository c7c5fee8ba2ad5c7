/*
 * Bit flags for a view model's state; values combine bitwise, so Committed plus Added is 5.
 */
using System;

namespace Caffeine.Core
{
    [Flags]
    public enum ViewModelState
    {
        Committed = 1,
        Removed = 2,
        Added = 4
    }
}
