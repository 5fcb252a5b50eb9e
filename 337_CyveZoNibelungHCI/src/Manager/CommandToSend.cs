/*
 * Holds one queued HCI command: its opcode, the packet bytes, a sequence identifier, an optional
 * connection handle and descriptive text, plus a settable after-send handler. Everything except
 * the handler is fixed at construction. Dispose only drops the handler, which the command manager
 * does when a queued command is replaced, removed or cleared.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.HCI.Manager
{
  using Communication.Base.HCI;

  public sealed class CommandToSend : IDisposable
  {
    private readonly CommandOpcode _cmdOpcode;
    private readonly byte[]        _cmdData;
    private readonly long          _identifier;
    private readonly string        _extraInfo;
    private readonly int           _connectionHandleValue;

    public CommandOpcode Opcode
    {
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _cmdOpcode; }
    }

    public byte[] Data
    {
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _cmdData; }
    }

    public long Identifier
    {
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _identifier; }
    }

    public string ExtraInfo
    {
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _extraInfo; }
    }

    public int ConnectionHandleValue
    {
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _connectionHandleValue; }
    }
    
    /// <summary>
    /// The only mutable member; the command manager sets it from the customAfterSendHandler passed
    /// to SendCommand.
    /// </summary>
    public CustomAfterSendHandler SignalAfterSend { get; set; }
    
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public CommandToSend( CommandOpcode opcode, byte[] data, long identifier, int connectionHandleValue, string extraInfo = null )
    {
      _cmdOpcode             = opcode ?? throw new ArgumentNullException( nameof(opcode) );
      // Stores the caller's array itself, not a copy, so later changes to that array show through
      // Data.
      _cmdData               = data ?? throw new ArgumentNullException( nameof(data) );
      _identifier            = identifier;
      _extraInfo             = extraInfo;
      _connectionHandleValue = connectionHandleValue;
    }


    public void Dispose()
    {
      SignalAfterSend = null;
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public override string ToString()
    {
      string GetConnectionHandleValue()
      {
        // -1 means no connection, so the handle is left out of the text.
        if (ConnectionHandleValue != -1) {
          return $", connectionHandleValue: {ConnectionHandleValue}";
        }

        return "";
      }

      return $"Opcode: {Opcode} (id: {Identifier}{GetConnectionHandleValue()}), {Data.Length} bytes to send";
    }
  }
}
