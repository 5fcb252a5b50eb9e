/*
 * Abstract hooks that return a bool for each HCI event or LE meta event, given its code and
 * payload.
 */
namespace CyveZo.Nibelung.HCI
{
  using Core.Domain;
  using HCI.Domain;

  public abstract class IEventInterceptor
  {
    public abstract bool AllowHciEvent( HciEvent eventCode, byte[] data );

    public abstract bool AllowHciLeMetaEvent( HciLeMetaEvent metaEventCode, byte[] data );
  }
}
