/*
 * Holds four unsigned 32-bit values as one value type, copied on assignment.
 */
namespace SYDENOR.Common.Resources.Cache
{
    internal struct ABCDStruct
    {
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
}
