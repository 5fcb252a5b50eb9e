/*
 * Acts as the client end of an IMC session for a module, living as a remoting object whose lease
 * never expires. LaunchIMC asks the module to launch its IMC part with this client and attaches
 * the ping handler. ServerReady then stores the server, starts the 90-second ping timer and raises
 * IMCServerReady. DataReady and IMCCmd relay data and commands between the server and subscribers.
 * StopServer tears the session down.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Windows.Threading;
using Privevex.Noah.IMC;
using Privevex.Noah.Modules;
using PrileNor;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Noah4Host
{
    public class ImcClient : MarshalByRefObject, IMCClientCtrl, IIMCClient
    {
        
        /// <summary>
        /// The module responsible for creating this client object
        /// </summary>

        private Module _targetModule;
        /// <summary>
        /// True only while a server implementing IIMCServerEx is held, which is from ServerReady
        /// until StopServer or the TargetModule setter clears it.
        /// </summary>
        public bool IsServerReady 
        {
            get { return _targetServer != null;  }
        }

        // timer to keep fitting software informed of "server alive"
        private DispatcherTimer _PingTimer;

        // Ping cycle period
        private const int PING_TIMER_PERIOD_MS = 1000 * 90;

        // Holds the currently active measure if any
        private IIMCServerEx _targetServer;
        public Module TargetModule
        {
            get
            {
                return _targetModule;
            }
            // Closes the old module's IMC before the swap, then stops any active server, so a new
            // module never inherits the previous server.
            set
            {
                if (_targetModule != null)
                {
                    _targetModule.CloseIMC();
                    _targetModule = null;
                }
                _targetModule = value;
                if (_targetServer != null)
                {
                    _targetServer.Stop();
                    _targetServer = null;
                }
            }
        }

        public ImcClient(Module targetModule = null)
        {            
            _targetModule = targetModule;
            
            _PingTimer = new DispatcherTimer();
            // 1000 * 90 gives 90000 ms, so once started the timer ticks every 90 seconds.
            _PingTimer.Interval = new TimeSpan(0, 0, 0, 0, PING_TIMER_PERIOD_MS);
        }

        public void DataReady(object data)
        {
            if (_ServerDataReady != null)
                _ServerDataReady(data);
        }
        
        public void ServerReady(ref object IIMCServer)
        {
            // The as-cast yields null for a server lacking IIMCServerEx, leaving IsServerReady
            // false and IMCCmd a no-op.
            _targetServer = IIMCServer as IIMCServerEx;

            _PingTimer.Start();

            if (_ImcServerReady != null)
                _ImcServerReady();
        }
        public void GetClientPtr(out object pDispClient)
        {
            // Always hands back null; no client pointer is exposed.
            pDispClient = null;
        }
        
        public void IMCCmd(int CommandID, int lParam, ref object pvData, ref int pResult)
        {
            if (_targetServer != null)
            {
                // Stopping and restarting the timer restarts its 90-second countdown, so the next
                // ping comes 90 seconds after this command.
                _PingTimer.Stop();
                _targetServer.CommandEx(CommandID, lParam, ref pvData, ref pResult);
                _PingTimer.Start();
            }
        }
        
        public void LaunchIMC(Object pDispModuleServer, String bstrServerName)
        {
            if (_targetModule != null)
            {
                _targetModule.LaunchIMCModule(this);
                // Only the handler is attached here; the timer itself starts in ServerReady.
                _PingTimer.Tick += pingTimer_Tick;
            }
        }
        /// <summary>
        /// Each step is null-guarded, so a second call only stops the timer and removes the handler
        /// again.
        /// </summary>
        public void StopServer()
        {
            if (_targetServer != null)
            {
                _targetServer.Stop();
                _targetServer = null;
            }
            _PingTimer.Stop();
            _PingTimer.Tick -= pingTimer_Tick;
            if (_targetModule != null)
            {                
                _targetModule.CloseIMC();
                _targetModule = null;

            }
        }

        private event IMCClientEvents_IMCServerReadyEventHandler _ImcServerReady;
        public event IMCClientEvents_IMCServerReadyEventHandler IMCServerReady
        {
            // The public events wrap private ones that DataReady and ServerReady raise.
            add { _ImcServerReady += value; }
            remove { _ImcServerReady -= value; }
        }

        private event IMCClientEvents_ServerDataReadyEventHandler _ServerDataReady;
        public event IMCClientEvents_ServerDataReadyEventHandler ServerDataReady
        {
            add { _ServerDataReady += value; }
            remove { _ServerDataReady -= value; }
        }

        public override Object InitializeLifetimeService()
        {
            // A null lease gives this remoting object an unlimited lifetime.
            return null;
        }

        private void pingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                object ping = new object();
                int rc = 0;
                _targetServer.CommandEx(4096, 0, ref ping, ref rc);
            }
            catch (Exception ex)
            {

                // Ping failures go to ExceptionHandler instead of escaping into the dispatcher
                // loop.
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
