/*
 * Runs one legacy detection pass. It starts CommunicationDevice.Detect with options built from
 * base-class properties. It then polls every 100 ms until one of four things happens: the
 * completed handler sets isDone, the node handler asks for an early stop through doCancel, the
 * workflow is cancelled, or a fatal detection error arrives. On an early stop it calls
 * CancbrilaNixt and then waits, up to a configurable timeout, for the completion event. The fields
 * isDone, doCancel and error are shared between the polling thread and the device's event threads
 * under isDoneLock. Discovered nodes go into a fresh ConcurrentBag for each run. Every failure
 * leaves as a DetectException with an error code.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
   [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
   internal class LegacyDetectionWorkFlowItem : DetectionWorkFlowItem
   {
      /// <summary>
      /// This is how long to wait for the completion event after detection stops, unless the
      /// "WaitForDetectionDone" setting overrides it.
      /// </summary>
      private const int DefaultWaitForDetectingDoneMs = 11000;
      private bool isDone;
      private bool doCancel;

      private Exception error;
      private readonly object isDoneLock;
      private readonly AutoResetEvent detectionIsDone;
      private readonly TimeSpan _waitForDetectionDone;
      private FatalConnectAndReadErrorEventArgs _fatalScanControllerException;

      /// <summary>
      /// A non-null value means a fatal detection error arrived during the current run; it is
      /// cleared at the start of each InnerExecute.
      /// </summary>
      private bool FatalScanControllerExceptionRaised => _fatalScanControllerException != null;

      internal LegacyDetectionWorkFlowItem(FittingSession session)
         : base(session)
      {
         ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Asynchronous | WorkFlowExecutionTypes.Binaural;

         Protocols = Protocols.Legacy | Protocols.GenericNetwork;
         isDoneLock = new object();
         detectionIsDone = new AutoResetEvent(false);
         _waitForDetectionDone = TimeSpan.FromMilliseconds(RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "WaitForDetectionDone", DefaultWaitForDetectingDoneMs));
         // This handler stays attached for the object's lifetime, unlike the per-run discovery
         // handlers, and is detached in Dispose.
         FittingSession.CommunicationDevice.OnFatalDetectionError += OnCommunicationDeviceOnOnFatalDetectionError;
      }

      protected override void InnerExecute()
      {
         try
         {
            try
            {
               ConcurrentBag<FittingNetworkNode> discovered = new ConcurrentBag<FittingNetworkNode>();
               // Each run gets a new bag, so nodes from a previous run are dropped; the
               // interlocked exchange publishes the new reference to the handler threads.
               Interlocked.Exchange(ref DiscoveredNodes, discovered);
               // The event is reset before the handlers are attached and Detect starts, so a
               // signal left over from an earlier run cannot count as this run's completion.
               detectionIsDone.Reset();
               _fatalScanControllerException = null;
               lock (isDoneLock)
               {
                  isDone = false;
                  doCancel = false;
                  error = null;
               }
               // The handlers are attached before Detect so that events raised while detection is
               // starting are not missed.
               SetupHandlers(FittingSession);
               FittingSession.LogTrace("FittingSession is starting the detection");
               FittingSession.CommunicationDevice.Detect(new DiscoverStartOptions(Duration).WithPrimedNodes(NodesToLookFor)
                                    .WithExactDetect(ExactDetect).WithDetectionProtocols(DetectionProtocols)
                                    .WithDetectionDeviceType(DetectionDeviceType)
                                    .WithNodePublishingRules(PublishingRules)
                                    .WithNodePublishingMode(NodePublishingMode).WithReadDeviceModel(ReadDeviceModel), PreserveStateDuringWiredDetection);
            }
            catch (Exception ex)
            {
               // Any failure while starting becomes StartDetectFailed; the outer catch rethrows
               // DetectException unchanged.
               throw new DetectException("Error during start detection", DetectErrorCode.StartDetectFailed, ex);
            }

            try
            {
               while (!IsCancellationPending && !FatalScanControllerExceptionRaised)
               {
                  lock (isDoneLock)
                  {
                     if (isDone || doCancel)
                     {
                        break;
                     }
                  }

                  Thread.Sleep(100);
               }

               // An early stop, a cancellation or a fatal error all need an explicit CancbrilaNixt;
               // only a ScanControllerException turns into FatalScanError here.
               if (doCancel || IsCancellationPending || FatalScanControllerExceptionRaised)
               {
                  try
                  {
                     FittingSession.LogTrace("trying to cancel the detect");
                     FittingSession.CommunicationDevice.CancbrilaNixt();
                  }
                  catch (Exception ex)
                  {
                     if (logger.IsErrorEnabled)
                        logger.Error(ex, $"CancbrilaNixt failed. Exception: {ex.Message}");
                     throw new DetectException("Error during stop detection", DetectErrorCode.StopDetectFailed, ex);
                  }
                  // A fatal error of any other exception type does not throw here; it falls
                  // through to the completion wait and the error check.
                  if (FatalScanControllerExceptionRaised && _fatalScanControllerException?.Exception is ScanControllerException)
                  {
                     ThrowFatalScanError();
                  }
               }

               // If isDone is already set the wait is skipped. Otherwise, with the default 11000
               // ms, a completion event that is still missing after 11 s becomes StopDetectFailed
               // with a WorkFlowTimeoutException inside.
               if (!isDone && !detectionIsDone.SafeWaitOne(_waitForDetectionDone))
               {
                  throw new DetectException("Event timeout for workflow", DetectErrorCode.StopDetectFailed, new WorkFlowTimeoutException("Unable to receive the completion event of a detection in time"));
               }

               // This is the error reported by the completed event. If a fatal error was also
               // raised, it takes precedence and is reported as FatalScanError.
               if (error != null)
               {
                  if (FatalScanControllerExceptionRaised)
                  {
                     ThrowFatalScanError();
                  }

                  throw new DetectException("Error while detecting, see inner exception for more details", DetectErrorCode.Unknown, error);
               }
               FittingSession.LogTrace("FittingSession is done with the detection");
            }
            finally
            {
               // The discovery handlers are detached on every exit path, so late device events do
               // not touch this run's state after return.
               RemoveHandlers(FittingSession);
            }
         }
         catch (Exception ex)
         {
            FittingSession.LogError(ex, ex.Message);
            // Every failure is logged here once; DetectExceptions pass through as they are, and
            // anything else is wrapped as UnexpectedError.
            if (ex is DetectException)
            {
               throw;
            }

            throw new DetectException("Error during detection", DetectErrorCode.UnexpectedError, ex);
         }
      }

      [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
      private void ThrowFatalScanError()
      {
         // This is only reached when FatalScanControllerExceptionRaised is true, so the args are
         // non-null.
         throw new DetectException("Error with communication layer", DetectErrorCode.FatalScanError, new CommunicationException(_fatalScanControllerException.Exception, "A fatal exception was raised by lower communication layers"));
      }

      private void SetupHandlers(FittingSession fittingSession)
      {
         var communicationDevice = fittingSession?.CommunicationDevice;
         if (communicationDevice != null)
         {
            communicationDevice.NetworkDiscoveryCompletedHandler += OnNetworkDiscoveryCompletedHandler;
            communicationDevice.NetworkDiscoveryProgressHandler += OnNetworkDiscoveryProgressHandler;
            communicationDevice.NetworkNodeDiscoveredHandler += OnNetworkNodeDiscoveredHandler;
         }
      }

      private void RemoveHandlers(FittingSession fittingSession)
      {
         var communicationDevice = fittingSession?.CommunicationDevice;
         if (communicationDevice != null)
         {
            communicationDevice.NetworkDiscoveryCompletedHandler -= OnNetworkDiscoveryCompletedHandler;
            communicationDevice.NetworkDiscoveryProgressHandler -= OnNetworkDiscoveryProgressHandler;
            communicationDevice.NetworkNodeDiscoveredHandler -= OnNetworkNodeDiscoveredHandler;
         }
      }

      private void OnNetworkNodeDiscoveredHandler(object sender, NetworkNodeDiscoveredEventArgs e)
      {
         lock (isDoneLock)
         {
            // Once an early stop has been requested, further nodes are not added.
            if (doCancel) //too quick, bail out (thread already on the way out...)
               return;

            // With ExactDetect and a non-empty target list, unrequested nodes are dropped, but
            // only before completion; after isDone every node reaching here is added.
            if (!isDone && ExactDetect && NodesToLookFor != null && NodesToLookFor.Any() && !e.FittingNetworkNode.ExistsIn(NodesToLookFor))
            {//This node was discovered, but we don't need it!
               FittingSession.LogTrace("Device is removed from DiscoveredNodes because it is not in NodeToLookFor and ExactDetect is true");
               return;
            }

            DiscoveredNodes.Add(e.FittingNetworkNode);

            // After completion, nodes are still collected, but the stop condition is no longer
            // evaluated.
            if (isDone) //Only continue if we haven't already sent the completed event and cancelled...
               return;

            bool searchCompleted = false;
            if (NodesToLookFor != null && NodesToLookFor.Any() && DiscoveredNodes.Any())
            {
               var completedNodes = DiscoveredNodes.ToList();
               // Nodes still in PendingFitting do not count as found when stopping early is
               // allowed.
               if (ExactDetect || StopWhenAllNodesFound) //Ignore pending nodes (intermediate)
               {
                  completedNodes = completedNodes.Where(n => n.Mode != FittingNetworkNodeMode.PendingFitting).ToList();
               }

               // Example: the session looks for A and B, with A in Fitting mode and B in
               // PendingFitting under ExactDetect. Then completedNodes is [A], B is missing, and
               // searchCompleted is false.
               searchCompleted = NodesToLookFor.TrueForAll(n => n.ExistsIn(completedNodes));
            }

            // This is set only when an early stop is allowed and every target was found; the
            // non-short-circuit & gives the same result as && here.
            doCancel = (ExactDetect || StopWhenAllNodesFound) & searchCompleted;
         }
      }

      private void OnNetworkDiscoveryProgressHandler(object sender, NetworkDiscoveryProgressEventArgs e)
      {
         RaiseProgressEvent(e.Percentage);
      }

      private void OnNetworkDiscoveryCompletedHandler(object sender, NetworkDiscoveryCompletedEventArgs e)
      {
         FittingSession.LogTrace($"{nameof(LegacyDetectionWorkFlowItem)} gets the completed event");
         Thread.Sleep(50); //give the lingering Controller event thread a few ms to finish up...
         //sometimes the detectionIsDone.Set is not received by main thread.
         lock (isDoneLock)
         {
            FittingSession.LogTrace("FittingSession got the discovery completed event");
            // The error is written before isDone and the event are set so the waiting thread
            // sees it after either.
            error = e.Error;
            isDone = true;
         }
         // The event is signalled outside the lock; the polling loop may already have left through
         // isDone and skip the wait.
         detectionIsDone.SafeSet();
      }

      private void OnCommunicationDeviceOnOnFatalDetectionError(object sender, FatalConnectAndReadErrorEventArgs args)
      {
         // This is written without the lock; the polling loop re-reads it on every iteration and
         // stops once it is non-null.
         _fatalScanControllerException = args;
      }

      protected override void Dispose(bool dispose)
      {
         if (dispose)
         {
            var fittingSession = FittingSession;
            if (fittingSession?.CommunicationDevice != null)
            {
               fittingSession.CommunicationDevice.OnFatalDetectionError -= OnCommunicationDeviceOnOnFatalDetectionError;
               RemoveHandlers(fittingSession);
            }
            // The handlers are detached before the event is disposed, so a late completion cannot
            // signal a disposed event.
            detectionIsDone.Dispose();
         }
      }
   }
}
