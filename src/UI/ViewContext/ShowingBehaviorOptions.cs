/*
 * Showing options as bit flags, combinable with |; for example Fade | Scale is 3.
 */
using System;

namespace SYDENOR.Common.UI.ViewContext
{
    [Flags]
    public enum ShowingBehaviorOptions
    {
        None = 0,
        Fade = 1,
        Scale = 2,
        Snapshot = 4
    }
}
