/*
 * Queues outgoing HCI commands and hands them out one at a time to the communication manager while
 * free command buffers remain. SendCommand validates and stamps a command, registers a pending
 * entry with the issued-command manager, queues the command, signals the communication manager,
 * then blocks until the response arrives, retrying when the status is an LMP transaction
 * collision. GetCommandToSend uses up one buffer for each command it dequeues, and
 * SetCommandBuffers refills the count and signals again. Responses reach waiters through
 * FindAndSignalPendingCommand, and queue and buffer changes happen under _commandLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using NLog;

namespace CyveZo.Nibelung.HCI.Manager
{
  using Core;
  using Core.Domain;
  using Exceptions;
  using Communication.Base.HCI;
  using Communication.Base.HCI.Response;

  internal class CommandManager : ICommandManager, IDisposable
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly ICommunicationManager _communicationManager;
    private readonly IIssuedCommandManager _issuedCommandManager;
    private readonly IPerfCounterHelper    _perfCounterHelper;
    private readonly object                _commandLock;

    /// <summary>
    /// Not readonly because a replace or removal builds a new queue rather than editing this one in
    /// place.
    /// </summary>
    private Queue< CommandToSend > _commandsToSend;
    /// <summary>
    /// Shown as &lt;added/replaced/removed&gt; in the queue text; each counter goes up at most once
    /// per queued command.
    /// </summary>
    private long                   _totalAddedCommands;
    private long                   _totalReplacedCommands;
    private long                   _totalRemovedCommands;
    /// <summary>
    /// How many more commands may be handed out; each dequeue decrements it, and SetCommandBuffers
    /// overwrites it.
    /// </summary>
    private int                    _freeCommandBuffers;
    /// <summary>
    /// Source of each command's Identifier, increasing by one per command sent.
    /// </summary>
    private long                   _commandIdentifier;

    public virtual int FreeCommandBuffers => _freeCommandBuffers;
    public virtual int CommandsInQueue => _commandsToSend.Count;
    public virtual bool AnyPendingCommands => _commandsToSend.Count > 0;
        
    public CommandManager( ICommunicationManager communicationManager, IIssuedCommandManager issuedCommandManager,
                           IPerfCounterHelper perfCounterHelper )
    {
      _commandLock       = new object();
      _commandsToSend    = new Queue< CommandToSend >();

      _communicationManager = communicationManager ?? throw new ArgumentNullException( nameof(communicationManager) );
      _issuedCommandManager = issuedCommandManager ?? throw new ArgumentNullException( nameof(issuedCommandManager) );
      _perfCounterHelper    = perfCounterHelper ?? throw new ArgumentNullException( nameof(perfCounterHelper) );

      // Starts with one free buffer, so the first command can go out before any count is set.
      ResetFreeCommandBuffers();
      Logger.Debug( "Instantiating {0}()", GetType().Name );
    }

    /// <summary>
    /// Takes _commandLock so that signalling a response cannot interleave with queue and buffer
    /// changes made under the same lock.
    /// </summary>
    public virtual void FindAndSignalPendingCommand( CommandOpcode opcode, CommandResponseBase response )
    {
      lock (_commandLock) {
        _issuedCommandManager.FindAndSignalCommand( opcode, response);
      }
    }

    public void CancelAllCommandsForConnection( int connectionHandleValue, byte hciErrorCode )
    {
      _issuedCommandManager.CancelAllCommandsForConnection( connectionHandleValue, hciErrorCode );
    }

    /// <summary>
    /// Returns null when the queue is empty or no buffer is free. The count is checked again inside
    /// the lock because another thread may dequeue between the outer check and taking the lock.
    /// </summary>
    public virtual CommandToSend GetCommandToSend()
    {
      CommandToSend commandToSend = null;

      if ( _commandsToSend.Count > 0 ) {

        lock (_commandLock) {

          if (_commandsToSend.Count > 0) {

            if (_freeCommandBuffers > 0) {

              Interlocked.Decrement( ref _freeCommandBuffers );
              commandToSend = _commandsToSend.Dequeue();

              if ( Logger.IsDebugEnabled ) {
                Logger.Debug( "GetCommandToSend: {0}(Id: {1}, args: {2})", commandToSend.Opcode,
                              commandToSend.Identifier, commandToSend.Data.ToHexString() );
              }
            } else {

              // When a single command is waiting, the shortage is logged at Debug; with two or
              // more waiting, it is logged at Warn along with the whole queue.
              LogLevel level = _commandsToSend.Count > 1 ? LogLevel.Warn : LogLevel.Debug;

              if (Logger.IsEnabled( level )) {
                string queue = GetCommandsInQueueAsText();
                Logger.Log( level, "Out of command-buffers (Queue: [{0}])", queue );
              }
            }
          }
        }
      }

      return commandToSend;
    }

    public virtual void ResetFreeCommandBuffers()
    {
      SetCommandBuffers( 1 );
    }

    /// <summary>
    /// Overwrites the count rather than adding to it. Any positive value wakes the communication
    /// manager, outside the lock, so queued commands can go out; for example, setting 3 with two
    /// commands queued lets both be dequeued and leaves 1.
    /// </summary>
    public virtual void SetCommandBuffers( int freeBuffers )
    {
      bool restartPacketHandler;
      int  previousBuffers;
            
      lock (_commandLock) {
        previousBuffers    = Interlocked.Exchange( ref _freeCommandBuffers, freeBuffers );
        restartPacketHandler = _freeCommandBuffers > 0;
      }

      if (restartPacketHandler) {
        _communicationManager.SignalHciPacketToSend();
      }

      Logger.Debug( "Setting Free-Command-Buffers : {0} (was {1})", freeBuffers, previousBuffers );
    }

    /// <summary>
    /// Makes up to five attempts. A result whose status is not an LMP collision is returned at
    /// once; a collision on attempts one to four leads to a pause and a resend, and on the fifth
    /// the collision result itself is returned. A HciCommandStatusException is rethrown with its
    /// original stack unless it carries the collision status and attempts remain.
    /// </summary>
    public virtual SendResult< T > SendCommand< T >( CommandOpcode       commandOpCode, byte[] data, int connectionHandleValue,
                                                     TimeSpan?           timeout = null,
                                                     string              extraInfo = null,
                                                     CustomAfterSendHandler customAfterSendHandler = null )
      where T : CommandResponseBase
    {

      const int numOfLmpRetries        = 5;
      const int lmpSleepBetweenRetries = 200; // 200 ms

      Exception lastException = null;
      int       numRetries    = 0;

      //
      // Retry 5 times
      while ( numRetries < numOfLmpRetries ) {

        // In case of failure, a 200 ms pause is applied
        if (numRetries > 0) {

          Logger.Debug( "Wait {0} ms before retrying", lmpSleepBetweenRetries );
          Thread.Sleep( lmpSleepBetweenRetries );

          Logger.Debug( "Retrying HCI {0} {1} / {2} ...", commandOpCode, numRetries, numOfLmpRetries );
        }

        try {
          // Send HCI Command
          SendResult< T > result = SendCommandWorker< T >( commandOpCode, data, connectionHandleValue, timeout,
                                                           extraInfo, customAfterSendHandler );

          // Counted after every worker call that returns, whatever its status.
          _perfCounterHelper.Hci_IncrCommandsSend();

          // Check HCI Status
          if ( result.Status != HciErrorCode.LmpErrorTransactionCollision ) {
            return result;
          }

          _perfCounterHelper.Hci_IncrLmpErrors();
          Logger.Warn( "HCI {0} failed with LMP Collision Error as status. Try {1} / {2}", commandOpCode,
                       numRetries + 1, numOfLmpRetries  );

          if ( numRetries >= numOfLmpRetries - 1 ) {
            return result;
          }
        } catch ( HciCommandStatusException ex ) {
          Logger.Warn( "HCI {0} LMP Collision Error. Try {1} / {2}", commandOpCode, numRetries + 1, numOfLmpRetries  );

          if ( ex.Status != HciErrorCode.LmpErrorTransactionCollision || numRetries >= numOfLmpRetries - 1 ) {
            ExceptionDispatchInfo.Capture( ex ).Throw();
            throw;
          }

          lastException = ex;
        }

        numRetries++;
			}
			
			if ( lastException == null ) {
				throw new HciCommandException( commandOpCode, "Command failed after {0} attempts", numOfLmpRetries );
			}
						
			throw lastException;
		}

    public virtual PendingCommand PrepareSecondaryResponse( CommandOpcode commandOpcode, int connectionHandleValue )
    {
      return _issuedCommandManager.PrepareCommand( commandOpcode, connectionHandleValue );
    }
        
    /// <summary>
    /// Throws on a null opcode, null data or more than 255 bytes of data. The pending entry is
    /// prepared before the command is queued, so it already exists when the communication manager
    /// can pick the command up; the method then waits on it through WaitForResponse with the given
    /// timeout.
    /// </summary>
    private SendResult< T > SendCommandWorker< T >( CommandOpcode       opcode, byte[] data, int connectionHandleValue,
                                                    TimeSpan? timeout = null, string extraInfo = null,
                                                    CustomAfterSendHandler customAfterSendHandler = null)
      where T : CommandResponseBase
    {

      if (opcode == null) {
        throw new ArgumentNullException( nameof(opcode) );
      }

      if (data == null) {
        throw new ArgumentNullException( nameof(data) );
      }

      if (data.Length > 255) {
        throw new ArgumentException( $"Parameter {nameof(data)} exceed {255} bytes",
                                     nameof(data) );
      }

      PendingCommand pending = _issuedCommandManager.PrepareCommand( opcode, connectionHandleValue );

      // Writes the length byte into the caller's buffer: the number of bytes after that byte, e.g.
      // 10 bytes with the length at index 2 give 7.
      data[ HciTransportLayerHeaderOffset.ParameterTotalLength ]
        = (byte)( data.Length - HciTransportLayerHeaderOffset.ParameterTotalLength - 1 );

      // The command holds the same array that was passed in, with the length byte already written
      // into it.
      CommandToSend commandToSend = new CommandToSend( opcode, data, _commandIdentifier++, connectionHandleValue,
                                                       extraInfo ){ SignalAfterSend = customAfterSendHandler };
            
      ReplaceOrAddCommandToQueue( commandToSend );

      _communicationManager.SignalHciPacketToSend();

      return new SendResult< T >( pending.WaitForResponse< T >( connectionHandleValue, timeout ), pending );
    }
        

    /// <summary>
    /// LeSetHostChannelClassification: at most one stays queued, and a new one takes the old one's
    /// place in the order while the old one is disposed. LeConnectionUpdate: every queued update
    /// for the same connection handle is disposed and dropped, and the new one goes to the back, so
    /// [A, U(h1), B, U(h2)] plus U(h1) becomes [A, B, U(h2), U(h1)]. Other opcodes are simply
    /// appended.
    /// </summary>
    private void ReplaceOrAddCommandToQueue( CommandToSend command )
    {
      lock (_commandLock) {

        if ( command.Opcode == CommandOpcode.LeSetHostChannelClassification ) {

          CommandToSend[] queue = _commandsToSend.ToArray();

          int foundIndex = Array.FindIndex( queue, c => c.Opcode == command.Opcode );

          if (foundIndex < 0) {
            _commandsToSend.Enqueue( command );
            Interlocked.Increment( ref _totalAddedCommands );
            return;
          }

          queue[ foundIndex ].Dispose();
          queue[ foundIndex ] = command;
          _commandsToSend = new Queue< CommandToSend >( queue );
          Interlocked.Increment( ref _totalReplacedCommands );

        } else if ( command.Opcode == CommandOpcode.LeConnectionUpdate ) {

          var kept = new List< CommandToSend >();

          foreach (var c in _commandsToSend) {

            if ( c.Opcode != command.Opcode || c.ConnectionHandleValue != command.ConnectionHandleValue ) {
              kept.Add( c );
            } else {
              c.Dispose();
            }
          }

          // The removed counter goes up once however many commands were dropped; the added counter
          // goes up only when nothing was dropped.
          if (_commandsToSend.Count != kept.Count) {
            _commandsToSend = new Queue< CommandToSend >( kept );
            Interlocked.Increment( ref _totalRemovedCommands );
          } else {
            Interlocked.Increment( ref _totalAddedCommands );
          }
        
          _commandsToSend.Enqueue( command );
        } else {
          _commandsToSend.Enqueue( command );
          Interlocked.Increment( ref _totalAddedCommands );
        }
      }
    }

    /// <summary>
    /// Builds entries like "Op (extra) (id: 7, connectionHandleValue: 3)", prefixed by the three
    /// counters; a handle of -1 is left out.
    /// </summary>
    internal string GetCommandsInQueueAsText()
    {
      string GetExtraInfo( CommandToSend command )
      {
        if (!string.IsNullOrEmpty( command.ExtraInfo )) {
          return " (" + command.ExtraInfo + ")";
        }

        return string.Empty;
      }

      string GetConnectionHandleValue( CommandToSend command )
      {
        if (command.ConnectionHandleValue != -1) {
          return $", connectionHandleValue: {command.ConnectionHandleValue}";
        }

        return "";
      }

      var queue = from c in _commandsToSend
                      select $"{c.Opcode}{GetExtraInfo( c )} (id: {c.Identifier}{GetConnectionHandleValue( c )})";
            
      return $"<{_totalAddedCommands}/{_totalReplacedCommands}/{_totalRemovedCommands}> " + string.Join( ", ", queue );
    }

    /// <summary>
    /// Disposes every queued command, which clears its after-send handler, then empties the queue;
    /// pending entries held by the issued-command manager are not touched here.
    /// </summary>
    public void Dispose()
    {
      foreach (CommandToSend cmd in _commandsToSend) {
        cmd.Dispose();
      }

      _commandsToSend.Clear();
    }
  }
}
