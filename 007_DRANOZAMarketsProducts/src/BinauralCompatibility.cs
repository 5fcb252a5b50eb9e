/*
 * Models binaural compatibility outcomes as a fixed set of struct values, each pairing an integer
 * code with a message string id and a label shown in the debugger. Identity rests only on the
 * code: equality, hashing and both operators compare it, so the string id and label never affect
 * comparisons.
 */
using System;
using System.Diagnostics;

namespace DRANOZA.Markets.Products;

/// <summary>
/// The binaural compatibility stringids
/// </summary>
[DebuggerDisplay("{_DebuggerDisplay,nq}")]
public struct BinauralCompatibility : IEquatable<BinauralCompatibility>
{
    public static BinauralCompatibility Compatible { get; } = new(0, "2197", "Compatible");
    public static BinauralCompatibility IncompatibleWireless { get; } = new(1, "3512", "IncompatibleWireless");
    public static BinauralCompatibility IncompatibleAlgo { get; } = new(2, "10460", "IncompatibleAlgo");
    public static BinauralCompatibility IncompatibleAccessories { get; } = new(3, "6125", "IncompatibleAccessories");
    public static BinauralCompatibility IncompatibleMFI { get; } = new(4, "7519", "IncompatibleMFI");
    public static BinauralCompatibility IncompatibleCICWireless { get; } = new(5, "10326", "IncompatibleCICWireless");
    public static BinauralCompatibility IncompatibleReceiverType { get; } = new(6, "9355", "IncompatibleReceiverType");
    /// <summary>
    /// Shares its message string id with IncompatibleAlgo, yet code 7 versus 2 keeps the two
    /// unequal.
    /// </summary>
    public static BinauralCompatibility IncompatibleFamilyGroup { get; } = new(7, "10460", "IncompatibleFamilyGroup");
    public static BinauralCompatibility IncompatibleCROSTransmitters { get; } = new(8, "11144", "IncompatibleCROSTransmitters");
    public static BinauralCompatibility IncompatibleCrosFittingSupport { get; } = new(9, "9355", "IncompatibleCrosFittingSupport");
    public static BinauralCompatibility IncompatibleDedicatedBimodals { get; } = new(10, "11403", "IncompatibleDedicatedBimodals");
    public static BinauralCompatibility IncompatibleDedicatedBimodal { get; } = new(11, "9355", "IncompatibleDedicatedBimodal");


    private int _Code;
    public string MessageStringId { get; init; } = "";

    private string _DebuggerDisplay;

    /// <summary>
    /// Private, so outside code gets only these static values or default, whose code 0 makes it
    /// compare equal to Compatible.
    /// </summary>
    private BinauralCompatibility(int code, string stringId, string debuggerDisplay)
    {
        _Code = code;
        MessageStringId = stringId;
        _DebuggerDisplay = debuggerDisplay;
    }




    public bool Equals(BinauralCompatibility other)
    {
        return _Code == other._Code;
    }

    public override bool Equals(object? obj)
    {
        // Null or a boxed value of any other type yields false instead of throwing.
        if (obj is BinauralCompatibility)
        {
            var x = (BinauralCompatibility)obj;
            return Equals(x);
        }
        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(_Code);
    }

    public static bool operator ==(BinauralCompatibility left, BinauralCompatibility right)
    {
        // Resolves to the static object.Equals, which boxes both sides and ends in the overridden
        // Equals above, so only the codes are compared.
        return Equals(left, right);
    }

    public static bool operator !=(BinauralCompatibility left, BinauralCompatibility right)
    {
        return !(left == right);
    }
}
