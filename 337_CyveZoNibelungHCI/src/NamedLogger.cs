/*
 * Serializes work per name rather than writing any log. Constructing an instance blocks until it
 * acquires the Monitor on that name's shared object, and Dispose releases it, so a using block
 * serializes all code holding the same name. Names come from the opcode, optionally with a
 * "CommandStatus_" prefix or a "##" plus connection handle suffix.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Nibelung.HCI
{
  using Core.Domain;
  using Communication.Base.HCI;

  internal sealed class NamedLogger : IDisposable
  {
    /// <summary>
    /// Holds one lock object per name, created on first use; nothing here removes entries.
    /// </summary>
    private readonly static Dictionary< string, object > Loggers = new Dictionary< string,object >();
    private readonly static object TableLock = new object();

    private object _currentLock;

    public static NamedLogger GetCommandStatusLogger( CommandOpcode opcode )
    {
      if (opcode == null) {
        throw new ArgumentNullException( nameof(opcode) );
      }

      return new NamedLogger( "CommandStatus_" + opcode.Name );
    }

    public static NamedLogger GetCommandLogger( CommandOpcode opcode )
    {
      if (opcode == null) {
        throw new ArgumentNullException( nameof(opcode) );
      }

      return new NamedLogger( opcode.Name );
    }
        
    public static NamedLogger GetCommandLogger( CommandOpcode opcode, ConnectionHandle connectionHandle )
    {
      if (opcode == null) {
        throw new ArgumentNullException( nameof(opcode) );
      }

      return new NamedLogger( opcode.Name + "##" + connectionHandle );
    }

    private NamedLogger( string name )
    {
      if (name == null) {
        throw new ArgumentNullException( nameof(name) );
      }

      lock (TableLock) {
        if (!Loggers.TryGetValue( name, out _currentLock )) {
          _currentLock = Loggers[ name ] = new object();
        }
      }

      System.Threading.Monitor.Enter( _currentLock );
    }
        
    /// <summary>
    /// Must run on the thread that constructed the instance, since Monitor.Exit requires the owning
    /// thread; a second call does nothing because the lock reference is cleared.
    /// </summary>
    public void Dispose()
    {
      if (_currentLock != null) {
        System.Threading.Monitor.Exit( _currentLock );
        _currentLock = null;
      }
    }
  }
}
