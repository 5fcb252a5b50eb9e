using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The data logging of one instrument: the demo data the product data defines (its parameters
    /// and points are the template), the data read from the instrument and the data the host kept.
    /// </summary>
    public class ADL : IDisposable
    {
        public ADL(ISession session, IStringServiceManager stringMgr)
        {
            DemoData = new ADLData(ADLSource.Demo, session, stringMgr);
            HIData = new ADLData(ADLSource.HI, session, stringMgr);
            HostData = new ADLData(ADLSource.Host, session, stringMgr);
            DataPointColors = new List<Color>();
        }

        public ADLData DemoData { get; set; }
        public ADLData HIData { get; set; }
        public ADLData HostData { get; set; }
        public List<Color> DataPointColors { get; set; }
        public ADLLoggingStates LoggingState { get; set; }
        public ADLSupportLevels SupportLevel { get; set; }

        /// <summary>
        /// Set by the ADL page's binaural reset: the binaural (E2E) logged data is to be cleared.
        /// No writer in this version reads it yet.
        /// </summary>
        public bool ClearBASSADLLoggingData { get; set; }

        /// <summary>
        /// Reads each parameter the demo data defines from the instrument (its RatatoskID gives the
        /// logged values, one a point in the points' order) into HIData, and works out the
        /// observations from them.
        /// </summary>
        public void ReadFromHI(IFrameWorkController frameWorkController, EarSide side)
        {
            if (frameWorkController == null || DemoData == null)
            {
                return;
            }

            HIData.Parameters.Clear();
            foreach (ADLParameter demo in DemoData.Parameters.Values)
            {
                if (string.IsNullOrEmpty(demo.RatatoskID) || !frameWorkController.HasFeatureOnInstrument(side, demo.RatatoskID))
                {
                    continue;
                }

                ADLParameter parameter = demo.Clone();
                IEnumerable logged = frameWorkController.GetInstrumentFeature(side, demo.RatatoskID) as IEnumerable;
                List<int> values = logged == null ? new List<int>() : logged.Cast<object>().Select(v => Convert.ToInt32(v)).ToList();
                for (int i = 0; i < parameter.ADLDataPoints.Count; i++)
                {
                    parameter.ADLDataPoints[i].YValue = i < values.Count ? values[i] : 0;
                }
                parameter.UpdateYRange();
                HIData.Parameters.Add(parameter.ID, parameter);
            }

            HIData.Side = side;
            HIData.LastLoadDate = DateTime.Now;
            HIData.CalculateObservations(side);
        }

        /// <summary>
        /// A reset asked for clears the instrument's logged data (the driver's data-logging reset
        /// and commit commands) and starts the host's count again; logging then goes on.
        /// </summary>
        public void WriteToHI(IFrameWorkController frameWorkController, EarSide side)
        {
            if (frameWorkController == null || LoggingState != ADLLoggingStates.Reset)
            {
                return;
            }

            frameWorkController.ExecuteCommandOnInstrument(side, "DataLogging.ResetDataInRam");
            frameWorkController.ExecuteCommandOnInstrument(side, "DataLogging.CommitToNvram");
            HIData.Parameters.Clear();
            HostData.ADLResetDate = DateTime.Now;
            LoggingState = ADLLoggingStates.On;
        }

        public void Dispose()
        {
            DemoData.Dispose();
            HIData.Dispose();
            HostData.Dispose();
        }
    }
}
