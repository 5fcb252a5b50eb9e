using CyveZo.Ratatosk.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product {
  /// <summary>
  /// Gatt variable containing a BLE gatt byte which can be set independently from the original entry
  /// </summary>
  public class GattByteVariable : GattVariable {
    /// <summary>
    /// Creates a new instance with the Value and Index specified for a given Name
    /// </summary>
    /// <param name="name">Entry Name</param>
    /// <param name="value">Value of the byte</param>
    /// <param name="index">Index of byte to change</param>
    public GattByteVariable(string name, byte value, int index) : base(name, value, index) {
    }

    /// <summary>
    /// Updates entry with this instance Value at Index.
    /// </summary>
    /// <param name="entry">Entry to update</param>
    public override void UpdateEntry(GattEntry entry) {
      // Any database entries that has more than a single field is stored internally as a multidimentional array.
      if (entry.FieldCount > 1) {
        // A multi-field entry is only accepted when its elements are bytes; any other element type
        // is rejected before the array is touched.
        if (entry.InnerElementType != typeof(byte)) {
          throw new ArgumentException("Byte values must be inside an array");
        }

        // The cast yields null rather than throwing when the stored value is not a byte[], so the
        // null check below covers both a missing value and a wrong shape.
        var data = entry.Value as byte[];
        if (data == null) {
          throw new ArgumentNullException("Entry had null data");
        }

        if (Index < 0 || Index > data.Length) {
          throw new ArgumentOutOfRangeException("Index");
        }

        // The byte is written into the existing array in place, and the array is assigned back so
        // the entry sees the change.
        data[Index] = (byte)Value;
        entry.Value = data;
      }
      else {
        // Cast the object to its raw type of injected inside an array (as per the above section for multi element arrays)
        // Casting first ensures like-for-like type compatibility, i.e. a given variable may only update a matching entry
        if (entry.InnerElementType == typeof(byte)) {
          if (Index != 0) {
            throw new ArgumentOutOfRangeException("Index");
          }

          // A single byte entry is replaced outright, so only Index 0 is meaningful here.
          entry.Value = (byte)Value;
        }
        else if (entry.InnerElementType == typeof(short)) {
          if (Index > 2) {
            throw new ArgumentOutOfRangeException("Index");
          }

          // Convert value into source type (short) bytes and insert the new byte variable
          var bytes = BitConverter.GetBytes((short)entry.Value);
          // BitConverter uses the machine's byte order, so on a little-endian host Index 0 is the
          // low byte; for example 0x1234 with Index 0 set to 0xFF becomes 0x12FF.
          bytes[Index] = (byte)Value;
          entry.Value = BitConverter.ToInt16(bytes, 0);
        }
        else if (entry.InnerElementType == typeof(int)) {
          if (Index > 4) {
            throw new ArgumentOutOfRangeException("Index");
          }

          // Convert value into source type (int) bytes and insert the new byte variable
          var bytes = BitConverter.GetBytes((int)entry.Value);
          // As with short, Index counts from the low byte on little-endian hosts; setting Index 3
          // of 0x00000001 to 0x80 gives 0x80000001, a negative int.
          bytes[Index] = (byte)Value;
          entry.Value = BitConverter.ToInt32(bytes, 0);
        }
        else {
          throw new NotSupportedException(string.Format("Element type '{0} is not supported.", entry.InnerElementType));
        }
      }
    }
  }

  /// <summary>
  /// Gatt variable containing a BLE gatt bit which can be set independently from the original entry
  /// </summary>
  public class GattBitVariable : GattVariable {
    /// <summary>
    /// Creates a new instance with the Value and Index specified for a given Name
    /// </summary>
    /// <param name="name">Entry Name</param>
    /// <param name="value">Value of the bit</param>
    /// <param name="index">Index of bit to change</param>
    public GattBitVariable(string name, bool value, int index) : base(name, value, index) {
      // The bit index is checked once here, so UpdateEntry can shift by Index without checking it
      // again; 0 to 31 matches the 32 bit int target.
      if(index < 0 || index > 31) {
        throw new ArgumentOutOfRangeException("Index must be between 0 and 31, both included", "index");
      }
    }

    /// <summary>
    /// Updates object with this instance Value at Index.
    /// </summary>
    /// <param name="entry">Entry to update</param>
    public override void UpdateEntry(GattEntry entry) {
      // Only a single scalar field can take a bit update, and arrays are refused.
      if(entry.FieldCount != 1) {
        throw new ArgumentException("Bitwise updates cannot update arrays");
      }

      // This check uses InnerValueType, while the byte variable checks InnerElementType, and the
      // cast below requires the stored value to be a boxed int.
      if(entry.InnerValueType != typeof(int)) {
        throw new ArgumentException("Bitwise operations only work on 32 bit integers");
      }

      // Extract value at index, and update it with the bit
      var mask = 1 << Index;
      var bit = (bool)Value;
      var data = (int)entry.Value;
      
      if(bit) {
        data |= mask;
      }
      else {
        // Clearing uses the inverted mask, so every other bit of the int is kept.
        data &= ~mask;
      }

      entry.Value = data;
    }
  }

  /// <summary>
  /// Convenience class for getting strongly typed values from a custom array with GattVariable containing name value pairs
  /// </summary>
  public static class GattVariableHelper {
    /// <summary>
    /// Get values from GattVariable array
    /// </summary>
    /// <param name="name">Property name</param>
    /// <param name="variables">GattVariables</param>
    /// <returns>Value, or null if no variable was found with the given name</returns>
    public static string DecodeString(string name, IEnumerable<GattVariable> variables) {
      if(variables == null) {
        throw new ArgumentNullException("variables");
      }

      // Only the first variable with a matching name is used; duplicates with other indices are
      // ignored.
      var variable = variables.FirstOrDefault(vv => vv.Name == name);
      if(variable == null) {
        return null;
      }

      return (string)variable.Value;
    }

    /// <summary>
    /// Get values from GattVariable array
    /// </summary>
    /// <param name="name">Property name</param>
    /// <param name="variables">GattVariables</param>
    /// <returns>Values, or null if no variable was found with the given name</returns>
    public static string[] DecodeStringArray(string name, IEnumerable<GattVariable> variables) {
      if(variables == null) {
        throw new ArgumentNullException("variables");
      }

      // Variables sharing a name are ordered by Index, so the array matches the element order of
      // the split entry.
      List<GattVariable> variableList = variables.Where(vv => vv.Name == name).OrderBy(vv => vv.Index).ToList();
      int variableCount = variableList.Count();
      if(variableCount == 0) {
        return null;
      }

      if(variableCount > 1) {
        // Values that are not strings become null elements here instead of throwing.
        return variableList.Select(v => v.Value as string).ToArray();
      }
      else {
        var variable = variableList.First();
        if(variable == null || variable.Value == null) {
          return null;
        }

        // A single variable may already hold the whole array and is returned as is, without
        // copying.
        if(variable.Value is string[]) {
          return (string[])variable.Value;
        }

        return new[] { variable.Value as string };
      }
    }

    /// <summary>
    /// Get values from GattVariable array
    /// </summary>
    /// <param name="name">Property name</param>
    /// <param name="variables">GattVariables</param>
    /// <returns>Value, or null if no variable was found with the given name</returns>
    public static T? DecodeNumber<T>(string name, IEnumerable<GattVariable> variables) where T : struct {
      if(variables == null) {
        throw new ArgumentNullException("variables");
      }

      var variable = variables.FirstOrDefault(vv => vv.Name == name);
      if(variable == null) {
        return null;
      }

      // Unboxing requires the stored type to be exactly T, so an int value read as short throws
      // InvalidCastException.
      return (T)variable.Value;
    }

    /// <summary>
    /// Get values from GattVariable array
    /// </summary>
    /// <param name="name">Property name</param>
    /// <param name="variables">GattVariables</param>
    /// <returns>Values, or null if no variable was found with the given name</returns>
    public static T[] DecodeArray<T>(string name, IEnumerable<GattVariable> variables) where T : struct {
      if(variables == null) {
        throw new ArgumentNullException("variables");
      }


      List<GattVariable> variableList = variables.Where(vv => vv.Name == name).OrderBy(vv => vv.Index).ToList();
      int variableCount = variableList.Count();
      if (variableCount == 0) {
        return null;
      }

      if(variableCount > 1) {
        // Each element must be boxed as exactly T, or the cast throws.
        return variableList.Select(v => (T)v.Value).ToArray();
      }
      else {
        var variable = variableList.First();
        if(variable == null || variable.Value == null) {
          return null;
        }

        if(variable.Value is T[]) {
          return (T[])variable.Value;
        }

        return new[] { (T)variable.Value };
      }
    }
  }
}
