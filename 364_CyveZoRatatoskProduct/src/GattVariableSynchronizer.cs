using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk.Product {
  /// <summary>
  /// This synchronizer is used to transfer a Gatt DB from previous devices to new devices
  /// </summary>
  [HasManualStateMaintenance]
  public class GattVariableSynchronizer : BlackboardSynchronizer<GattVariable, ReadOnlyCollection<GattVariable>> {
    /// <summary>
    /// Gets a list of Gatt entries retrieved from the layout
    /// </summary>
    private IEnumerable<GattEntry> GattEntries {
      // The sequence is lazy and is rebuilt on every enumeration; with no blackboard or no storage
      // layout it is empty.
      get {
        if(Blackboard != null) {
          if(Blackboard.StorageLayout == null) {
            yield break;
          }

          // Entries from every Gatt database layout item are flattened, so a name found in several
          // items resolves to the first one in dictionary order.
          foreach(var item in Blackboard.StorageLayout.LayoutItems.Values.Where(i => i is GattDatabaseLayoutItem).SelectMany(g => (g as GattDatabaseLayoutItem).Entries)) {
            yield return item;
          }
        }
      }
    }

    /// <summary>
    /// Constructor. Specifies that nulls (missing values) are not allowed and that the synchronizer is not only for presets.
    /// </summary>
    public GattVariableSynchronizer() {
      // Null updates are refused by the base settings, and Update also returns early on null.
      AllowsNull = false;
      OnlyForPreset = false;
    }

    /// <summary>
    /// Returns the result of all prior update operations in a format that can be assigned to the associated IBlackboardComponent
    /// </summary>
    /// <returns>All processed synchronization objects in a format that can be assigned to the associated IBlackboardComponent</returns>
    [Hidden]
    public override ReadOnlyCollection<GattVariable> CreateAssembledItems() {
      // The collection wraps AllItems directly, so later changes to AllItems show through it.
      return new ReadOnlyCollection<GattVariable>(AllItems);
    }

    /// <summary>
    /// Sets or gets one or more items through the specified vehicle
    /// </summary>
    /// <param name="channel">The communication mechanism through which sideeffect communication happens.
    /// Usually the only relevant sideeffect is to initiate or terminate a connection to make a read or write possible</param>
    /// <param name="synchronizationType">Specified wether the operation should involve accessing all or a portion of the available memory</param>
    public override void Synchronize(Channel channel, SynchronizationType synchronizationType) {
      // Intentionally left blank - no operation to do here
    }

    /// <summary>
    /// Updates (prepares for) writing or reading of the provided value as part of a later call to Read(Channel)/Write(Channel)
    /// </summary>
    /// <param name="value">A value to be read/written as described</param>
    [Hidden]
    public override void Update(object value, bool notForPreset) {
      // A null value is ignored instead of clearing a stored item.
      if(value == null) {
        return;
      }

      var typedValue = value as GattVariable;
      if(typedValue == null) {
        throw new ArgumentException(string.Format(Resources.UpdateOfWrongType, typeof(GattVariable).Name));
      }

      // Insert/update into collection of values
      allItems[typedValue.Key] = typedValue;

      // Find matching gatt entry and update the variable
      var entry = GattEntries.FirstOrDefault(e => e.Name == typedValue.Name);
      // A variable with no matching entry is still kept in allItems; it just isn't applied to the
      // layout.
      if(entry == null) {
        return;
      }

      // The entry is changed in place, so the layout holds the new value at once.
      typedValue.UpdateEntry(entry);
    }

    /// <summary>
    /// Disassembles the properties of the associated IBlackboardComponent and constructs and stores associated objects for each part
    /// </summary>
    /// <returns>Objects created from the disassembled properties</returns>
    [Hidden]
    public override IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType) {
      // Do nothing - return empty field
      yield break;
    }

    /// <summary>
    /// Assembles a number of memory blocks read from the byte array from a NVRAM and 
    /// sets the assembled synchronization object
    /// </summary>
    /// <param name="block">A section of the total memory array received from a hearing instrument
    /// which is to be assembled into synchronization object(s)</param>
    [Hidden]
    public override void UnpackFromMemoryBlock(MemoryBlock block) {
      // Do nothing - we are not actually interested in pulling Gatt entries
    }

    /// <summary>
    /// Assembles and decode all the provided memory blocks read from a hearing instrument and
    /// prepares the assembled data for assignment to member variables
    /// </summary>
    /// <param name="blocks">A number of child memory blocks which are to be assembled
    /// 
    /// The method is a variant of UnpackFromMemoryBlocks() where DecodeAssembledItems is called
    /// prior to assignment. This method offers the optimization advantage, that the
    /// synchronization object is able to see and use the context in which the
    /// synchronization objects is nested in when decoding is involed. Decoding is thus
    /// postponed to the decode call that already uses nested context.</param>
    [Hidden]
    public override void UnpackFromMemoryBlocks(IEnumerable<MemoryBlock> blocks) {
    }

    /// <summary>
    /// Unpacks the gatt variables from the entries in the storage layout
    /// </summary>
    public void DecodeGattDB() {
      // The variables are rebuilt from the current layout values, overwriting any items with the
      // same key.
      foreach(var g in GattEntries) {
        // A single valued gatt entry - decode the single variable
        if(g.FieldCount == 1) {
          var variable = new GattVariable(g.Name, g.Value);
          allItems[variable.Key] = variable;
            
          // Multiple valued ones must be split apart and decoded individually
        }
        else if(g.FieldCount > 1) {
          // Special handling of binary entries because they are represented by 2d arrays
          var valueArray = g.Type == GattEntryType.Binary ? ArrayHelper.ToJaggedArray(g.Value as byte[,]) : g.Value as Array;
          // If the value is neither a 2D byte array nor an Array, valueArray is null and this loop
          // throws.
          for(int i=0;i<valueArray.Length;i++) {
            var variable = new GattVariable(g.Name, valueArray.GetValue(i), i);
            allItems[variable.Key] = variable;
          }
        }
      }
    }

    /// <summary>
    /// Decode the bytes read from a hearing instrument
    /// Must be called after the actual sychronizer read/write operation
    /// </summary>
    public void DecodeProgramFromGatt() {
      // Extract the variables from the gatt entries, then lift the entries into the actual product variables
      DecodeGattDB();
      // Decoding the DB has to run first so the assembled items reflect the entries just read.
      DisassembleAndDecode(CreateAssembledItems());
    }
  }
}
