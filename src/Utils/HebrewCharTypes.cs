/*
 * Bit flags for Hebrew character classes; All is the union of the five, equal to 31.
 */
using System;

namespace SYDENOR.Common.Utils
{
    [Flags]
    public enum HebrewCharTypes
    {
        None = 0,
        Letter = 1,
        Vowel = 2,
        Biblical = 4,
        Yiddish = 8,
        Special = 16,
        All = Letter | Vowel | Biblical | Yiddish | Special
    }
}
