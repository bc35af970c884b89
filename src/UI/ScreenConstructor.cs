/*
 * Flags with two bits; Both is their union, 3, and None is zero.
 */
using System;

namespace SYDENOR.Common.UI
{
    [Flags]
    public enum ScreenConstructor
    {
        None = 0,
        SelfCreatedCM = 1,
        SharedCM = 1 << 1,
        Both = SelfCreatedCM | SharedCM
    }
}
