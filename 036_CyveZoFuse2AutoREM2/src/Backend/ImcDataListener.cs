/*
 * Turns IMC notifications into typed .NET events. StartListening registers four callbacks on the
 * wrapper under one Guid, and StopListening removes them with that same Guid. DataReady
 * deserializes the payload and routes it by runtime type. A DataReady payload goes to
 * HandleDataReady, which picks an event by Status. A TargetData payload becomes
 * TargetCurveRequested, and an ErrorInfo payload becomes ImcError. ServerReady feeds a made-up
 * PrepareSystemEnded record into the same switch. Sweep data is filtered and published through
 * ClientDataReady, unless its status XML marks it to be dropped. Handlers run synchronously on the
 * thread that delivered the notification.
 */
using Privevex.IMC2.DataDefinitions;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using SharedLib.Helpers;
using CyveZo.Fuse.UI.Support;
using SharedLib.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class ImcDataListener
    {
        private readonly IImcWrapper _ImcWrapper;
        /// <summary>
        /// One Guid per listener pairs its registrations with its unregistrations; a different
        /// instance cannot unregister these callbacks.
        /// </summary>
        private readonly Guid _EventIdentifier;

        public event IMCErrorHandler ImcError;
        public event ClientDataReadyEventHandler ClientDataReady;
        public event TargetCurveRequestedEventHandler TargetCurveRequested;
        public event EventHandler HeartBeatReceived;
        public event DataReadyEventHandler MeasurementEnded;
        public event DataReadyEventHandler PrepareSystemEnded;
        public event DataReadyEventHandler ProbeTubeCalibrationEnded;

        public IImcWrapper ImcClient => _ImcWrapper;

        public ImcDataListener(IImcWrapper imcWrapper)
        {
            if (imcWrapper.IsNull())
            {
                throw new ArgumentNullException("imcWrapper", "imcClient cannot be null");
            }

            _ImcWrapper = imcWrapper;

            _EventIdentifier = Guid.NewGuid();
        }

        /// <summary>
        /// Modifies the incoming record in place: data.Data is replaced by the filtered list before
        /// the event is raised.
        /// </summary>
        private void HandleMeasurementData(DataReady data)
        {
            var isClerisBugOccured = FixCalistoBug(data);

            if (!isClerisBugOccured)
            {
                // Points equal to -32767 in Frequency or Output are removed, as are null points.
                // For example, { (500, 60), (-32767, 0), (1000, -32767) } leaves only (500, 60).
                var EndOfMeasurementFrequency = -32767;
                data.Data = data.Data.Where(
                    x => x != null &&
                         x.Frequency != EndOfMeasurementFrequency &&
                         x.Output != EndOfMeasurementFrequency).ToList();
                                

                ClientDataReady?.Invoke(this, new DataReadyEventArgs(data));
            }
        }

        /// <summary>
        /// Returns true when StatusText parses as XML and the root element's combined text contains
        /// the substring "100". For example, &lt;s&gt;&lt;c&gt;100&lt;/c&gt;&lt;/s&gt; yields true,
        /// and so does any text containing "1000". If parsing fails, the document stays empty,
        /// DocumentElement is null, and the result is false.
        /// </summary>
        bool FixCalistoBug(DataReady data)
        {
            var resultBool = false;
            if (!string.IsNullOrWhiteSpace(data.StatusText))
            {
                // StatusText comes from IMC unit and contains an XML document that needs to be parsed

                var xmlDocument = new XmlDocument();

                try
                {
                    xmlDocument.LoadXml(data.StatusText);
                }
                catch (XmlException)
                {
                }

                if (xmlDocument != null)
                {
                    if (xmlDocument.DocumentElement?.InnerText != null &&
                        xmlDocument.DocumentElement.InnerText.Contains("100"))
                    {
                        resultBool = true;
                    }      
                }
            }

            return resultBool;
        }

        /// <summary>
        /// The server sends no DataReady notification for this state, so a DataReady with Status
        /// PrepareSystemEnded is synthesized and routed through HandleDataReady.
        /// </summary>
        internal Task ServerReady(NotifyEventArgs data)
        {
            // according to IMC Documentation, with this event we provide the server status
            // No IMC2Event.EvtDataReady event will be called, but  IMC2Event.EvtServerReady instead.
            this.HandleDataReady(new DataReady
            {
                Status = DataReadyType.PrepareSystemEnded
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Registered only so that StartListening and StopListening cover all four notification
        /// types; it does nothing.
        /// </summary>
        internal Task CommandReceived(NotifyEventArgs data)
        {
            return Task.CompletedTask;
        }

        internal Task Stop(NotifyEventArgs data)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null deserialization result is ignored quietly. A non-null payload of any other type
        /// throws back into the wrapper's notification call.
        /// </summary>
        internal Task DataReady(NotifyEventArgs data)
        {
            var deserializedData = data.CmdData.DeserializeIMCDataReady();

            if (deserializedData.IsNotNull())
            {
                if (deserializedData is Privevex.IMC2.DataDefinitions.DataReady)
                {
                    HandleDataReady((DataReady) deserializedData);
                }
                else if (deserializedData is TargetData)
                {
                    HandleTargetDataReady((TargetData)deserializedData);
                }
                else if (deserializedData is ErrorInfo)
                {
                    // ErrorInfo whose StatusText is exactly the .NET null-reference message is
                    // dropped; any other error is raised as ImcError.
                    if (((ErrorInfo) deserializedData).StatusText != "Object reference not set to an instance of an object.")
                    {
                        ImcError?.Invoke(this, new IMCErrorEventArgs((ErrorInfo) deserializedData));
                    }
                }
                else
                {
                    throw new Exception("IMC listener received unknown data type");
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only RequestTargetValues raises an event; other target event types are ignored.
        /// </summary>
        internal virtual void HandleTargetDataReady(TargetData data)
        {
            if (data.EventType == TargetEventType.RequestTargetValues)
            {
                TargetCurveRequested?.Invoke(this, new TargetCurveRequestedEventArgs(data));
            }
        }

        /// <summary>
        /// Statuses without a case here are dropped with no event. Only SweepEnded carries curve
        /// data on to ClientDataReady.
        /// </summary>
        internal void HandleDataReady(DataReady data)
        {
            switch (data.Status)
            {
                case DataReadyType.HeartBeat:
                    HeartBeatReceived?.Invoke(this, new DataReadyEventArgs(data));
                    break;

                case DataReadyType.MeasurementEnded:
                    MeasurementEnded?.Invoke(this, new DataReadyEventArgs(data));
                    break;

                case DataReadyType.PrepareSystemEnded:
                    PrepareSystemEnded?.Invoke(this, new DataReadyEventArgs(data));
                    break;

                case DataReadyType.PropeCalibrationEnded:
                    ProbeTubeCalibrationEnded?.Invoke(this, new DataReadyEventArgs(data));
                    break;

                case DataReadyType.SweepEnded:
                    HandleMeasurementData(data);
                    break;
            }
        }

        internal async Task StartListening()
        {
            // Each call is awaited in turn, so a failure part way leaves the earlier types
            // registered.
            await _ImcWrapper.RegisterAction(_EventIdentifier, this.DataReady, NotificationType.IMCDataReady);
            await _ImcWrapper.RegisterAction(_EventIdentifier, this.ServerReady, NotificationType.IMCServerReady);
            await _ImcWrapper.RegisterAction(_EventIdentifier, this.CommandReceived, NotificationType.IMCCommandReceived);
            await _ImcWrapper.RegisterAction(_EventIdentifier, this.Stop, NotificationType.IMCStop);
        }

        internal async Task StopListening()
        {
            await _ImcWrapper.UnregisterAction(_EventIdentifier, NotificationType.IMCDataReady);
            await _ImcWrapper.UnregisterAction(_EventIdentifier, NotificationType.IMCServerReady);
            await _ImcWrapper.UnregisterAction(_EventIdentifier, NotificationType.IMCCommandReceived);
            await _ImcWrapper.UnregisterAction(_EventIdentifier, NotificationType.IMCStop);
        }

        public delegate void IMCErrorHandler(object sender, IMCErrorEventArgs e);
        public delegate void ClientDataReadyEventHandler(object sender, DataReadyEventArgs e);
        public delegate void TargetCurveRequestedEventHandler(object sender, TargetCurveRequestedEventArgs e);
        public delegate void DataReadyEventHandler(object sender, DataReadyEventArgs e);
    }
}
