using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using NLog;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Product
{
  /// <summary>
  /// Synchronization and communication between the Ratatosk Product API and the instrument.
  /// A synchronizer represent a number of BlackboardProperties.
  /// </summary>
  /// <typeparam name="TEncoded">The type that can be directly communicated with the instrument.</typeparam>
  /// <typeparam name="TAssembled">The type of the data that is enclosed in the synchronizer. The getting and setting of this type of object is also
  /// the type that can be used to read from and write to the Ratatosk Product API.</typeparam>
    public abstract class BlackboardSynchronizer<TEncoded, TAssembled> : BlackboardSynchronizer
  {
    /// <summary>
    /// A collection of all the encoded items.
    /// </summary>
    protected Dictionary<string, TEncoded> allItems = new Dictionary<string, TEncoded>();

    /// <summary>
    /// A collection of all the items that are updated but not yet written to the instrument.
    /// </summary>
    protected Dictionary<string, TEncoded> updatedItems = new Dictionary<string, TEncoded>();

    /// <summary>
    /// Will create an asseambled version for all Ratatosk Product API methods that is synchronized by
    /// this synchronizer
    /// </summary>
    [Hidden]
    public abstract TAssembled CreateAssembledItems();

    /// <summary>
    /// Determines whether to force the data portion of the memory block to be of a certain size.
    /// </summary>
    public bool OverrideSize { get; set; }

    /// <summary>
    /// Returns a collection of all the encoded values.
    /// </summary>
    public virtual ReadOnlyCollection<TEncoded> AllItems => new ReadOnlyCollection<TEncoded>(new List<TEncoded>(allItems.Values));

    /// <summary>
    /// Returns a collection of all the updated encoded values.
    /// </summary>
    public ReadOnlyCollection<TEncoded> UpdatedItems => new ReadOnlyCollection<TEncoded>(new List<TEncoded>(updatedItems.Values));

    /// <summary>
    /// These let the non-generic base and its callers learn the generic arguments without knowing
    /// them at compile time.
    /// </summary>
    internal override Type EncodedType => typeof (TEncoded);

    internal override Type AssembledType => typeof (TAssembled);
    [Hidden]
    public void ClearUpdatedItems()
    {
      // Drops only pending changes; allItems keeps the full encoded state.
      updatedItems.Clear();
    }
    [Hidden]
    public virtual void ClearAllItems()
    {
      // Pending changes are cleared together with the full set so no update remains that points to
      // an item that is gone.
      updatedItems.Clear();
      allItems.Clear();
    }
    [Hidden]
    public override void Update(object value, bool notForPreset)
    {
    }
    [Hidden]
    public void UpdateMany(IEnumerable<TEncoded> values, bool notForPreset)
    {
      // A null sequence is treated as no values rather than an error.
      if (values != null) {
        foreach (TEncoded item in values) {
          Update(item, notForPreset);
        }
      }
    }
    [Hidden]
    public virtual void DisassembleAndDecode(TAssembled assembledItems)
    {
      // This is the cached list, so sorting it reorders the cache itself for later callers too.
      var list = DecodedProperties;
      Comparison<BlackboardProperty> sortNames = delegate (BlackboardProperty a, BlackboardProperty b)
      {
        return a.Name.CompareTo(b.Name);
      };

      // Sorting by name gives a fixed order, so property change events are raised in the same
      // order on every call.
      list.Sort(sortNames);

      var dec = Blackboard.GetDecoders().ToDictionary();
      foreach (var prop in list) {
        // The indexer throws KeyNotFoundException if a property in the list has no decoder entry
        // under its name.
        foreach (var decoder in dec[prop.Name]) {
          object val = decoder.Decode(assembledItems);
          // A null decode falls back to the property's default. With several decoders for one
          // name, the last one's value is what remains.
          prop.SetValueAndRaiseEvent(val ?? prop.DefaultValue);
        }
      }

      // Runs after every property has been set, so overrides see the fully decoded state.
      AfterDisassemble();
    }

    [Hidden]
    public virtual void AfterDisassemble()
    {

    }

      /// <summary>
      /// Synchronize is called after the presynchronize and after the transformation is invoked.
      /// </summary>
      /// <param name="channel">Current active channel, e.g. nonserpent to serpent,
      /// unless there are multiple serpent channels</param>
      /// <param name="synchronizationType">Whether the type of this synchronization is initial, full, noforcedtransformation, MinimalChangedValues</param>
      /// <remarks>Currently there is no error handling</remarks>

      public override void Synchronize(Channel channel, SynchronizationType synchronizationType)
    {
      // After a synchronize the pending changes are dropped; derived overrides that write them out
      // must do so before calling this base.
      ClearUpdatedItems();
    }
  }
}
