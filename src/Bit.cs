/*
 * Provides four serializable bit-set value types over 8, 16, 32 and 64-bit unsigned storage, with
 * bit index 0 as the least significant bit. Single bits come from toBit and are combined with or,
 * and-not and shifts, while count walks every position. Because these are structs, mutating
 * methods change only the variable they are called on, so a copy returned by a property or passed
 * as an argument changes independently. The static and helpers rely on this when they invert their
 * rhs copy and clear those bits from the lhs copy.
 */
using System;
using System.Diagnostics;
using UnityEngine;

[Serializable]
[DebuggerDisplay("{_bits}")]
public struct Bit16 {
    [SerializeField]
    private ushort _bits;

    /// <summary>
    /// Takes a raw mask rather than an index, so Bit16(5) sets bits 0 and 2.
    /// </summary>
    public Bit16(ushort bits = 0) {
        _bits = bits;
    }

    /// <summary>
    /// Each array entry is a bit index, not a mask. Duplicates are harmless, and a null array gives
    /// an empty set.
    /// </summary>
    public Bit16(int[] vals) {
        _bits = 0;
        if (vals == null) {
            return;
        }
        for (int i = 0; i < vals.Length; i++) {
            up(vals[i]);
        }
    }

    public Bit16(Bit16 bits) {
        _bits = bits._bits;
    }

    /// <summary>
    /// Both ends are inclusive: Bit16(2, 4) sets bits 2, 3 and 4, giving 28, while from greater
    /// than to leaves the set empty.
    /// </summary>
    public Bit16(int from, int to) {
        _bits = 0;
        upRange(from, to);
    }

    public ushort bits {
        get {
            return _bits;
        }
    }

    /// <summary>
    /// Counts by testing all 16 positions one at a time.
    /// </summary>
    public int count {
        get {
            int count_ = 0;
            for (int i = 0; i < 16; ++i) {
                if (!isUp(i)) {
                    continue;
                }
                count_++;
            }
            return count_;
        }
    }

    /// <summary>
    /// Both arguments arrive as copies, so inverting rhs does not touch the caller's value.
    /// Example: lhs 12 (1100) and rhs 10 (1010); inverted rhs has every bit except 1 and 3, so
    /// dropping it from lhs leaves 8 (1000), which is the bitwise and.
    /// </summary>
    public static Bit16 and(Bit16 lhs, Bit16 rhs) {
        var ret = lhs;
        rhs.invert();
        ret.drop(rhs);
        return ret;
    }

    public void up(int bit) {
        _bits |= toBit(bit);
    }

    public void up(Bit16 bits) {
        _bits |= bits._bits;
    }

    public void upRange(int from, int to) {
        for (int i = from; i <= to; ++i) {
            up(i);
        }
    }

    /// <summary>
    /// Sets count bits upward from start: upCount(3, 2) sets bits 3 and 4, and a count of zero or
    /// less sets nothing.
    /// </summary>
    public void upCount(int start, int count) {
        for (int i = 0; i < count; ++i) {
            up(start + i);
        }
    }

    public void drop(int bit) {
        // The ~ operator promotes to int, so the result is cast back to ushort before the and.
        _bits &= (ushort)(~toBit(bit));
    }

    public void drop(Bit16 bits) {
        _bits &= (ushort)(~bits._bits);
    }

    public void shiftL(int shiftCount) {
        // Bits pushed past position 15 are dropped by the cast: 0x8001 shifted left by 1 becomes
        // 0x0002.
        _bits = (ushort)(_bits << shiftCount);
    }

    public void shiftR(int shiftCount) {
        _bits = (ushort)(_bits >> shiftCount);
    }

    public void invert() {
        _bits = (ushort)(~_bits);
    }

    public bool isUp(int bit) {
        ushort bits = toBit(bit);
        return (_bits & bits) == bits;
    }

    /// <summary>
    /// True only when every bit of the mask is set here, so an empty mask always matches.
    /// </summary>
    public bool isUp(Bit16 bits) {
        return (_bits & bits._bits) == bits._bits;
    }

    /// <summary>
    /// Unlike isUp(Bit16), a single shared bit is enough.
    /// </summary>
    public bool isUpAnyBit(Bit16 bits) {
        return (_bits & bits._bits) > 0;
    }

    public bool isUpAnyBit() {
        return _bits > 0;
    }

    public void clear() {
        _bits = 0;
    }

    /// <summary>
    /// Maps bit index n to the one-bit mask 2^n, so 3 becomes 8.
    /// </summary>
    private ushort toBit(int shiftCount) {
        return (ushort)(1 << shiftCount);
    }
}

[Serializable]
[DebuggerDisplay("{_bits}")]
public struct Bit32 {
    [SerializeField]
    private uint _bits;

    public Bit32(uint bits = 0) {
        _bits = bits;
    }

    public Bit32(int[] vals) {
        _bits = 0;
        if (vals == null) {
            return;
        }
        for (int i = 0; i < vals.Length; i++) {
            up(vals[i]);
        }
    }

    public Bit32(Bit32 bits) {
        _bits = bits._bits;
    }

    public Bit32(int from, int to) {
        _bits = 0;
        upRange(from, to);
    }

    public uint bits {
        get {
            return _bits;
        }
    }

    public int count {
        get {
            int count_ = 0;
            for (int i = 0; i < 32; ++i) {
                if (!isUp(i)) {
                    continue;
                }
                count_++;
            }
            return count_;
        }
    }

    /// <summary>
    /// Uses the same and-not construction as Bit16.and, over 32 bits.
    /// </summary>
    public static Bit32 and(Bit32 lhs, Bit32 rhs) {
        var ret = lhs;
        rhs.invert();
        ret.drop(rhs);
        return ret;
    }

    /// <summary>
    /// Keeps the bits set in exactly one input: 12 xor 10 gives 6.
    /// </summary>
    public static Bit32 xor(Bit32 lhs, Bit32 rhs) {
        var ret = lhs;
        ret._bits ^= rhs.bits;
        return ret;
    }

    public void up(int bit) {
        _bits |= toBit(bit);
    }

    public void up(Bit32 bits) {
        _bits |= bits._bits;
    }

    public void upRange(int from, int to) {
        for (int i = from; i <= to; ++i) {
            up(i);
        }
    }

    public void upCount(int from, int count) {
        int counter = 0;
        int idx = from;
        while (counter < count) {
            // Shifts an int 1 and then casts; for idx 31 the int is negative and the cast yields
            // 0x80000000.
            _bits |= (uint)(1 << idx);
            ++counter;
            ++idx;
        }
    }

    public void drop(int bit) {
        // The ~ of a uint stays uint, so no cast is needed here, unlike in the 8 and 16-bit types.
        _bits &= ~toBit(bit);
    }

    public void drop(Bit32 bits) {
        _bits &= ~bits._bits;
    }

    public void shiftL(int shiftCount) {
        _bits = (uint)(_bits << shiftCount);
    }

    public void shiftR(int shiftCount) {
        _bits = (uint)(_bits >> shiftCount);
    }

    public void invert() {
        _bits = ~_bits;
    }

    public bool isUp(int bit) {
        uint bits = toBit(bit);
        return (_bits & bits) == bits;
    }

    public bool isUp(Bit32 bits) {
        return (_bits & bits._bits) == bits._bits;
    }

    public bool isUpAnyBit(Bit32 bits) {
        return (_bits & bits._bits) != 0;
    }

    public bool isUpAnyBit() {
        return _bits != 0;
    }

    public void clear() {
        _bits = 0;
    }

    private uint toBit(int shiftCount) {
        return (uint)(1 << shiftCount);
    }
}

[Serializable]
[DebuggerDisplay("{_bits}")]
public struct Bit64 {
    [SerializeField]
    private ulong _bits;

    public Bit64(ulong bits = 0) {
        _bits = bits;
    }

    public Bit64(int[] vals) {
        _bits = 0;
        if (vals == null) {
            return;
        }
        for (int i = 0; i < vals.Length; i++) {
            up(vals[i]);
        }
    }

    public Bit64(Bit64 bits) {
        _bits = bits._bits;
    }

    public Bit64(int from, int to) {
        _bits = 0;
        upRange(from, to);
    }

    public ulong bits {
        get {
            return _bits;
        }
    }

    public int count {
        get {
            int count_ = 0;
            for (int i = 0; i < 64; ++i) {
                if (!isUp(i)) {
                    continue;
                }
                count_++;
            }
            return count_;
        }
    }

    public void up(int bit) {
        _bits |= toBit(bit);
    }

    public void up(Bit64 bits) {
        _bits |= bits._bits;
    }

    public void upRange(int from, int to) {
        for (int i = from; i <= to; ++i) {
            up(i);
        }
    }

    public void upCount(int start, int count) {
        for (int i = 0; i < count; ++i) {
            up(start + i);
        }
    }

    public void drop(int bit) {
        _bits &= ~toBit(bit);
    }

    public void drop(Bit64 bits) {
        _bits &= ~bits._bits;
    }

    public void shiftL(int shiftCount) {
        _bits = (ulong)(_bits << shiftCount);
    }

    public void shiftR(int shiftCount) {
        _bits = (ulong)(_bits >> shiftCount);
    }

    public bool isUp(int bit) {
        ulong bits = toBit(bit);
        return (_bits & bits) == bits;
    }

    public bool isUp(Bit64 bits) {
        return (_bits & bits._bits) == bits._bits;
    }

    public bool isUpAnyBit(Bit64 bits) {
        return (_bits & bits._bits) != 0;
    }

    public bool isUpAnyBit() {
        return _bits != 0;
    }

    public void clear() {
        _bits = 0;
    }

    private ulong toBit(int shiftCount) {
        // The 1uL literal makes this a 64-bit shift; with an int 1, C# would mask the shift count
        // to its low 5 bits and only 32 positions would be reachable.
        return (ulong)(1uL << shiftCount);
    }
}

[Serializable]
[DebuggerDisplay("{_bits}")]
public struct Bit8 {
    [SerializeField]
    private byte _bits;

    public Bit8(byte bits = 0) {
        _bits = bits;
    }

    public Bit8(int[] vals) {
        _bits = 0;
        if (vals == null) {
            return;
        }
        for (int i = 0; i < vals.Length; i++) {
            up(vals[i]);
        }
    }

    public Bit8(Bit8 bits) {
        _bits = bits._bits;
    }

    public Bit8(int from, int to) {
        _bits = 0;
        upRange(from, to);
    }

    public byte bits {
        get {
            return _bits;
        }
    }

    public int count {
        get {
            int count_ = 0;
            for (int i = 0; i < 8; ++i) {
                if (!isUp(i)) {
                    continue;
                }
                count_++;
            }
            return count_;
        }
    }

    /// <summary>
    /// Example on 8 bits: lhs 6 (0110) and rhs 3 (0011); inverted rhs is 11111100, and dropping it
    /// from lhs leaves 2.
    /// </summary>
    public static Bit8 and(Bit8 lhs, Bit8 rhs) {
        var ret = lhs;
        rhs.invert();
        ret.drop(rhs);
        return ret;
    }

    public void up(int bit) {
        _bits |= toBit(bit);
    }

    public void up(Bit8 bits) {
        _bits |= bits._bits;
    }

    public void upRange(int from, int to) {
        for (int i = from; i <= to; ++i) {
            up(i);
        }
    }

    public void upCount(int start, int count) {
        for (int i = 0; i < count; ++i) {
            up(start + i);
        }
    }

    public void drop(int bit) {
        _bits &= (byte)(~toBit(bit));
    }

    public void drop(Bit8 bits) {
        _bits &= (byte)(~bits._bits);
    }

    public void shiftL(int shiftCount) {
        // The cast drops overflow: 0x81 shifted left by 1 gives 0x02.
        _bits = (byte)(_bits << shiftCount);
    }

    public void shiftR(int shiftCount) {
        _bits = (byte)(_bits >> shiftCount);
    }

    public void invert() {
        _bits = (byte)(~_bits);
    }

    public bool isUp(int bit) {
        byte bits = toBit(bit);
        return (_bits & bits) == bits;
    }

    public bool isUp(Bit8 bits) {
        return (_bits & bits._bits) == bits._bits;
    }

    public bool isUpAnyBit(Bit8 bits) {
        return (_bits & bits._bits) > 0;
    }

    public bool isUpAnyBit() {
        return _bits > 0;
    }

    public void clear() {
        _bits = 0;
    }

    private byte toBit(int shiftCount) {
        return (byte)(1 << shiftCount);
    }
}
