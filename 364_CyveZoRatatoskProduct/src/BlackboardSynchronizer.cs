using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Product
{
  /// <summary>
  /// Synchronization and communication between the Ratatosk Product API and the instrument.
  /// A synchronizer represent a number of BlackboardProperties.
  /// </summary>
  public abstract class BlackboardSynchronizer : BlackboardComponent
  {
    /// <summary>
    /// Internal, so only types in this assembly can derive from it; each instance gets its own
    /// InstanceId.
    /// </summary>
    internal BlackboardSynchronizer()
    {
      InstanceId = Guid.NewGuid();
    }

    /// <summary>
    /// Unique value identifying this instance.
    /// </summary>
    public Guid InstanceId { get; private set; }

    /// <summary>
    /// Presynchronize is called before any other parameter is synchronized.
    /// </summary>
    public virtual void Presynchronize(SynchronizationType synchronizationType)
    {
    }

    [Hidden]
    public abstract void Update(object value, bool notForPreset);

    /// <summary>
    /// The type of the enclosed data that can be directly communicated with the instrument.
    /// </summary>
    internal abstract Type EncodedType { get; }
    /// <summary>
    /// The type of the data that is enclosed in the synchronizer. The getting and setting of this type of object is also
    /// the type that can be used to read from and write to the Ratatosk Product API.
    /// </summary>
    internal abstract Type AssembledType { get; }

    [Hidden]
    public abstract IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType);

    [Hidden]
    public abstract void UnpackFromMemoryBlock(MemoryBlock block);

    [Hidden]
    public virtual void UnpackFromMemoryBlocks(IEnumerable<MemoryBlock> blocks)
    {
      foreach (var block in blocks)
      {
        UnpackFromMemoryBlock(block);
      }
    }


    /// <summary>
    /// Synchronize is called after the presynchronize, and after the initial (read) or before the terminating (write) invocation of the TransformationsInvoker class.
    /// </summary>
    /// <param name="channel">Current active channel, e.g. nonserpent to serpent,
    /// unless there are multiple serpent channels</param>
    /// <param name="synchronizationType">Initial, full, noforcedtransformation,  or MinimalChangedValues passed to the end of a write message.</param>
    /// <remarks>Currently there is no error handling</remarks>
    public virtual void Synchronize(Channel channel, SynchronizationType synchronizationType)
    {
    }

    /// <summary>
    /// If the value is the only one which can be performed first.
    /// </summary>
    /// <remarks>Only one property per synchronizer can have this set to true.</remarks>
    public bool MustBeFirstToBeSynchronized { get; protected set; }

    /// <summary>
    /// The synchronization priority.
    /// </summary>
    public int Priority { get; protected set; }


    /// <summary>
    /// Whether null values are allowed.
    /// </summary>
    public bool AllowsNull { get; protected set; }

    /// <summary>
    /// If the property should only be deployed on a preset (or other public interface request).
    /// </summary>
    public bool OnlyForPreset { get; protected set; }

    private readonly Logger logger =
            LogManager.GetLogger("Ratatosk.HearingInstrument.Synchronize");

    /// <summary>
    /// The decoded-property list is built lazily once and cached; listCreated, not an empty list,
    /// marks whether it is valid.
    /// </summary>
    private bool listCreated = false;
    private List<BlackboardProperty> decodedProperties = new List<BlackboardProperty>();
    /// <summary>
    /// Call this whenever the decoders or blackboard properties change, so the next read of
    /// DecodedProperties rebuilds the list.
    /// </summary>
    internal void ClearDecodedProperties()
    {
      decodedProperties.Clear();
      listCreated = false;
    }
    /// <summary>
    /// Holds the blackboard properties whose decoder produces this synchronizer's AssembledType,
    /// matched by property name. A property with no such decoder is left out even if it exists on
    /// the blackboard.
    /// </summary>
    internal List<BlackboardProperty> DecodedProperties
    {
      get
      {
        if (!listCreated) {
          // Flattens the decoder map to (key, decoder) pairs; a name repeated across keys only
          // matters for the Contains test below.
          var dec = Blackboard.GetDecoders().ToDictionary();
          var decNames = dec.Keys.SelectMany(key => dec[key], (key, de) => new { T = key, de }).Where(a => a.de.AssembledType == AssembledType).Select(a => a.de.PropertyName).ToArray();
          decodedProperties = Blackboard.Properties.Values.Where(p => decNames.Contains(p.Name)).ToList();
          listCreated = true;
        }

        return decodedProperties;
      }
    }

    /// <summary>
    /// Messages go out at Trace level with an "I " prefix, so they appear only when that logger is
    /// configured for Trace.
    /// </summary>
    protected void LogMessage(string message, params object[] args)
    {
      if (logger != null) {
        logger.Trace("I " + message, args);
      }
    }

  }
}
