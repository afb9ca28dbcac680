/*
 * Counts the set bits of a 32-bit value with parallel pair, nibble and byte sums. For example,
 * 0b1011 gives 3.
 */
namespace Zalnovia.Core.UDP
{
    public class ByteHelpers
    {
        public static uint Bitcount(uint value)
        {
            value = value - ((value >> 1) & 0x55555555);
            value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
            return (((value + (value >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24;
        }
    }
}
