/*
 * Reads GAP characteristics of a connected peer through the GATT controller and caches each
 * decoded value. On first use, every getter logs the call and then calls GetSingleCharacteristic.
 * That method discovers the GAP service once, keeps it in _gapService, and reads the
 * characteristic matching a UUID from GapConsts. A value is cached only after it decodes. An
 * absent optional characteristic returns null or a default without caching, so later calls read it
 * again.
 */
namespace CyveZo.Nibelung.GAP
{
  using System;
  using System.Linq;
  using System.Text;
  using Communication.Base;
  using Communication.Base.ATT;
  using Communication.Base.GAP;
  using Communication.Base.GATT;
  using global::Nibelung.Domain;
  using NLog;

  public class GapController : BaseController, IGapController
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IGattController _gattController;
    private IService _gapService;
    private string _deviceName;
    private  ushort? _appearance;
    private CentralAddressResolution? _ppcp;
    private PreferredConnectionParameters _preferredConnectionParameters;

    public GapController(IConnectionInfo connectionInfo, IAttController attController,
      IGattController gattController)
      : base(ValidateAll(connectionInfo, attController, gattController), connectionInfo)
    {
      _gattController = gattController;

      this.ControllerLogDebug("Instantiating {0}(Connection Handle: {1})", typeof(GapLayer).Name, connectionInfo.ConnectionHandle);
    }

    /// <summary>
    /// Runs inside the base constructor call, so null arguments throw before BaseController is
    /// built. It returns the static Logger only to feed that call; attController is checked but not
    /// stored.
    /// </summary>
    private static Logger ValidateAll(IConnectionInfo connectionInfo, IAttController attController, IGattController gattController)
    {
      if (connectionInfo == null) throw new ArgumentNullException(nameof(connectionInfo));
      if (attController == null) throw new ArgumentNullException(nameof(attController));
      if (gattController == null) throw new ArgumentNullException(nameof(gattController));
      return Logger;
    }

    public virtual string GetDeviceName()
    {
      LogApiCall("GetDeviceName()");

      // The name bytes are decoded as UTF-8 and kept. A missing characteristic throws instead of
      // caching anything.
      if (_deviceName == null)
      {
        var name = GetSingleCharacteristic(GapConsts.DeviceNameAttribute);
        if (name == null) throw new GapException("GAP Device Name not found");
        _deviceName = Encoding.UTF8.GetString(name);
      }
      return _deviceName;
    }

    public virtual ushort GetAppearance()
    {
      LogApiCall("GetAppearance()");

      if (_appearance == null)
      {
        var value = GetSingleCharacteristic(GapConsts.AppearanceAttribute);
        if (value == null) throw new GapException("GAP Appearance not found");
        // One byte is widened, so {0x41} gives 65. Two bytes go through BitConverter in machine
        // byte order. Any other length throws, and nothing is cached.
        switch (value.Length)
        {
          case 1:
            _appearance = (ushort)value[0];
            break;
          case 2:
            _appearance = BitConverter.ToUInt16(value, 0);
            break;
          default:
            throw new GapException("Invalid Appearance Characteristic");
        }
      }

      return _appearance.Value;
    }

    public virtual PreferredConnectionParameters GetPreferredConnectionParameters()
    {
      LogApiCall("GetPreferredConnectionParameters()");

      if (_preferredConnectionParameters == null)
      {
        var rawPccp = GetSingleCharacteristic(GapConsts.PPCPAttribute);

        // An absent characteristic returns null without caching, so the next call queries the peer
        // again.
        if (rawPccp == null) return null;

        // At least 8 bytes are needed for four ushorts at offsets 0, 2, 4 and 6; bytes past the
        // eighth are ignored.
        if (rawPccp.Length < 8) throw new GapException("Invalid data received for PPCP Characteristic");

        _preferredConnectionParameters = new PreferredConnectionParameters(
          BitConverter.ToUInt16(rawPccp, 0),
          BitConverter.ToUInt16(rawPccp, 2),
          BitConverter.ToUInt16(rawPccp, 4),
          BitConverter.ToUInt16(rawPccp, 6));
      }

      return _preferredConnectionParameters;
    }

    public virtual CentralAddressResolution GetCentralAddressResolution()
    {
      LogApiCall("GetCentralAddressResolution()");

      if (_ppcp == null)
      {
        var value = GetSingleCharacteristic(GapConsts.CentralAddressResolutionAttribute);

        // Absence is reported as NotSupported but not stored in _ppcp. Only the first byte is
        // read: 0 and 1 map to the two enum values, and any other value throws.
        if (value == null) return CentralAddressResolution.NotSupported;

        var ppcp = value[0];

        switch (ppcp)
        {
          case 0:
            _ppcp = CentralAddressResolution.NotSupported;
            break;
          case 1:
            _ppcp = CentralAddressResolution.Supported;
            break;
          default:
            throw new GapException("Unrecognized value for PPCP ({0})", ppcp);
        }
      }

      return _ppcp.Value;
    }

    /// <summary>
    /// Gets first GAP characteristic that matches uuid, or null if not found. Throws <see cref="GapException"/> if GAP Service cannot be found.
    /// </summary>
    /// <param name="uuid"></param>
    /// <returns></returns>
    /// <exception cref="GapException"></exception>
    private byte[] GetSingleCharacteristic(Uuid uuid)
    {
      // Service discovery stops at the first match, and the result is kept for all later lookups.
      // A failed discovery is retried on the next call, because _gapService stays null.
      if (_gapService == null)
      {
        _gapService = _gattController.DiscoverSpecificService(GapConsts.GenericAccessProfileUuid, exitOnFirstDiscovery: true).FirstOrDefault();
        if (_gapService == null) throw new GapException("GAP Service not found");
      }

      var characteristic = _gapService.Characteristics[uuid];
      // A null characteristic yields null, which each caller turns into a throw, a null or a
      // default.
      return characteristic?.ReadValue().ToArray();
    }

    #region IDisposable
    protected virtual void Dispose(bool disposing)
    {

    }

    /// <summary>
    /// Dispose(bool) holds no cleanup here. Dispose() still calls it and suppresses finalization,
    /// so subclasses can override it.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
