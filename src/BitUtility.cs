/*
 * Packs the low useBitCnt bits of a value into a byte at startBit and unpacks them again: val 5,
 * startBit 2 and useBitCnt 3 pack to 20, which unpacks back to 5.
 */
using UnityEngine;

public static class BitUtility {
    public static byte compressToBit8(int val, int startBit, int useBitCnt) {
        Bit8 mask;
        mask = new Bit8();
        mask.upCount(0, useBitCnt);
        var tmp = (val & mask.bits);
        tmp <<= startBit;
        return (byte)tmp;
    }

    public static int decompressFromBit8(byte bits, int startBit, int useBitCnt) {
        Bit8 mask;
        mask = new Bit8();
        mask.upCount(0, useBitCnt);
        bits >>= startBit;
        bits &= mask.bits;
        return bits;
    }
}
