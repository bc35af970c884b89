/*
 * Log categories as bit flags in a long, so several combine with |, as ControllerBase does with
 * Core | Init. Each member is a distinct bit. None is 1, not 0, so it also occupies a bit of its
 * own.
 */
using System;

namespace SYDENOR.Common.Logging
{
    [Flags]
    public enum LogCategory : long
    {
        None = 1,
        Network = 1 << 1,
        Feature = 1 << 2,
        UiEngine = 1 << 3,
        Application = 1 << 4,
        Core = 1 << 5,
        ThirdParty = 1 << 6,
        Machine = 1 << 7,
        Payments = 1 << 8,
        Performance = 1 << 9,
        Resources = 1 << 10,
        Dispose = 1 << 11,
        Social = 1 << 12,
        Event = 1 << 13,
        Api = 1 << 14,
        Create = 1 << 15,
        Read = 1 << 16,
        Update = 1 << 17,
        Delete = 1 << 18,
        Add = 1 << 19,
        Init = 1 << 20,
        EventStreaming = 1 << 21
    }
}
