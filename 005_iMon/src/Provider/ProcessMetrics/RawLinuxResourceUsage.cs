/*
 * Buffers of eighteen integers marshaled inline, as 4-byte or 8-byte values.
 */
using System.Runtime.InteropServices;

namespace iMon.Provider.ProcessMetrics
{
    public struct RawLinuxResourceUsage_32
    {
        /// <summary>
        /// SizeConst fixes the inline array length at eighteen elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18, ArraySubType = UnmanagedType.I4)]
        public int[] Raw;
    }

    public struct RawLinuxResourceUsage_64
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18, ArraySubType = UnmanagedType.I8)]
        public long[] Raw;
    }
}
