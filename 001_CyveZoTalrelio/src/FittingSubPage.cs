/*
 * Keeps the per-ear UI in step with the session's active left and right products. It listens to
 * session, device-communication, product and program events and funnels each into the virtual
 * RefreshSide with an ear side and a property key, which derived pages override to redraw.
 * Handlers on each product and its current program are attached per side, moved when the current
 * program changes, dropped when UI refresh is disabled, and re-attached when it is enabled or a
 * product is activated. Most product and program events are gated by CanPerformRefresh. Static
 * events let any code refresh every live page at once, and Dispose must run to detach a page from
 * them and from the session.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.Services;
using System;
using System.Windows.Controls;
using System.ComponentModel;

namespace CyveZo.Talrelio
{
    public class FittingSubPage : Page, IDisposable
    {
        /// <summary>
        /// Shared by every page. While it is true, CanPerformRefresh returns false, so product and
        /// program events stop calling RefreshSide; handlers stay attached, and program switches
        /// still rewire them.
        /// </summary>
        internal static bool IsRefreshSuspended { get; set; }

        /// <summary>
        /// Static, so one raise reaches every page that has been constructed and not yet disposed.
        /// Each page adds OnRefreshAllHandler in its constructor and removes it in Dispose.
        /// </summary>
        internal static event EventHandler OnRefreshAll = null;

        /// <summary>
        /// Raises the event with the property name as sender and no event args; OnRefreshAllHandler
        /// reads the name back from sender. Does nothing if no page has
        /// subscribed.
        /// </summary>
        internal static void RefreshAll(string property)
        {
            if (OnRefreshAll != null)
            {
                OnRefreshAll(property, null);
            }
        }

        /// <summary>
        /// Raised with a null sender and null args; this class raises it but never subscribes to
        /// it.
        /// </summary>
        internal static event EventHandler OnRefreshGainGridCellsRequest;

        internal static void RefreshGainGridCellsRequest()
        {
            if (OnRefreshGainGridCellsRequest != null)
            {
                OnRefreshGainGridCellsRequest(null, null);
            }
        }

        /// <summary>
        /// Keys passed as the property argument of RefreshSide so overrides can tell which change
        /// caused a refresh. Several of them equal the PropertyChanged names that the product and
        /// program handlers forward unchanged.
        /// </summary>
        public static class PropertyNameKeys
        {
            public const string ActiveProduct = "ActiveProduct";
            public const string AvailablePrograms = "AvailablePrograms";
            public const string CurrentProgram = "CurrentProgram";
            public const string Gains = "Gains";
            public const string MPO = "MPO";
            public const string Environment = "Environment";
            public const string Gain = "Gain";
            public const string Response = "Response";
            public const string Responses = "Responses";
            public const string CR = "CR";
            public const string SatisfyCurrentResponses = "SatisfyCurrentResponses";
            public const string SatisfyCurrentCR = "SatisfyCurrentCR";
            public const string SatisfyStartResponses = "SatisfyStartResponses";
            public const string SatisfyStartCR = "SatisfyStartCR";
            public const string SatisfyCurrentGains = "SatisfyCurrentGains";
            public const string SatisfyStartGains = "SatisfyStartGains";
            public const string IsFitted = "IsFitted";
            public const string State = "State";
            public const string DisplayTargets = "DisplayTargets";
            public const string IsAutorelated = "IsAutorelated";
            public const string MSGClampingCurve = "MSGClampingCurve";
            public const string MSGCurve = "MSGCurve";
            public const string UseGainClamping = "UseGainClamping";
            public const string activeProductRightPropertyName = "ActiveProductRight";
            public const string activeProductLeftPropertyName = "ActiveProductLeft";
            public const string ValueProperty = "Value";
            public const string TSGOutputCurveDbSPL = "TsgOutPutCurveInDBSPL";
            public const string TSGOutputCurveHL = "TsgOutputCurveInHL";
            public const string Mode = "Mode";
        }

        /// <summary>
        /// One instance per page, exposed through UILinkMgr; this class only creates it.
        /// </summary>
        private readonly DepObjLinkMgr _UILinkMgr = new DepObjLinkMgr();
        public FittingSubPage()
        {
            OnRefreshAll += OnRefreshAllHandler;
            // SubscribeToEvents is virtual, so an override runs here, before the derived class's
            // constructor body.
            SubscribeToEvents();
        }

        public DepObjLinkMgr UILinkMgr
        {
            get { return _UILinkMgr; }
        }

        /// <summary>
        /// No-op hook for derived pages. The side may be LEFT_EAR, RIGHT_EAR or BOTH_EARS;
        /// BOTH_EARS comes from the read, connect and host-loaded handlers and can come from
        /// OnProductActivated. The property is a PropertyNameKeys value, a forwarded
        /// PropertyChanged name, or whatever string was given to RefreshAll.
        /// </summary>
        public virtual void RefreshSide(EarSide side, string property)
        {
        }

        public virtual void RefreshSide(EarSide side, string property, CyveZo.Fuse.DomainFeature.Interfaces.IFeature feature)
        {
        }

        /// <summary>
        /// Returns null when the session has no active product for the side, or when that product
        /// has no current program.
        /// </summary>
        protected virtual Program RetrieveCurrentProgram(EarSide side)
        {
            Program currentProgram = null;
            ActiveProduct curProduct = Session.Instance.GetActiveProduct(side);
            if (curProduct != null)
            {
                currentProgram = curProduct.CurrentProgram;
            }
            return currentProgram;
        }

        /// <summary>
        /// Each -= before its += keeps a handler attached once however often this runs. That
        /// matters because OnProductActivated and OnEnableUIRefreshEvent call the per-side overload
        /// again.
        /// </summary>
        protected virtual void SubscribeToEvents()
        {
            SubscribeToEvents(EarSide.LEFT_EAR);
            SubscribeToEvents(EarSide.RIGHT_EAR);
            Session.Instance.ProductActivated += this.OnProductActivated;
            Session.Instance.DisableUIRefreshEvent -= this.OnDisableUIRefreshEvent;
            Session.Instance.DisableUIRefreshEvent += this.OnDisableUIRefreshEvent;
            Session.Instance.EnableUIRefreshEvent -= this.OnEnableUIRefreshEvent;
            Session.Instance.EnableUIRefreshEvent += this.OnEnableUIRefreshEvent;
            WinSession.Instance.ReadCompleted -= OnReadCompletedHandler;
            WinSession.Instance.ReadCompleted += OnReadCompletedHandler;
            WinSession.Instance.ConnectCompleted -= OnConnectCompletedHandler;
            WinSession.Instance.ConnectCompleted += OnConnectCompletedHandler;
            Session.Instance.HostLoaded -= OnHostLoaded;
            Session.Instance.HostLoaded += OnHostLoaded;
        }

        //Attaches event hanlders to an instance of ActiveProduct and its CurrentProgram
        private void SubscribeToEvents(EarSide side)
        {
            // Left or right program handlers are chosen by the product's own EarSide, not by the
            // side argument. If there is no current program yet, only the product-level handlers
            // are attached, and OnCurrentProgramChanged wires the program later.
            ActiveProduct curProduct = Session.Instance.GetActiveProduct(side);

            if (curProduct != null)
            {
                curProduct.CurrentProgramChanged -= OnCurrentProgramChanged;
                curProduct.CurrentProgramChanged += OnCurrentProgramChanged;
                curProduct.PropertyChanged -= OnProductPropertyChanged;
                curProduct.PropertyChanged += OnProductPropertyChanged;
                if (curProduct.CurrentProgram != null)
                {
                    if (curProduct.EarSide == EarSide.LEFT_EAR)
                    {
                        curProduct.CurrentProgram.PropertyChanged -= LeftProgramPropertyChanged;
                        curProduct.CurrentProgram.PropertyChanged += LeftProgramPropertyChanged;
                        curProduct.CurrentProgram.FittedEventHandler -= OnLeftProgramFittedEventHandler;
                        curProduct.CurrentProgram.FittedEventHandler += OnLeftProgramFittedEventHandler;
                    }
                    if (curProduct.EarSide == EarSide.RIGHT_EAR)
                    {
                        curProduct.CurrentProgram.PropertyChanged -= RightProgramPropertyChanged;
                        curProduct.CurrentProgram.PropertyChanged += RightProgramPropertyChanged;
                        curProduct.CurrentProgram.FittedEventHandler -= OnRightProgramFittedEventHandler;
                        curProduct.CurrentProgram.FittedEventHandler += OnRightProgramFittedEventHandler;
                    }
                }
            }
        }
        protected bool CanPerformRefresh()
        {
            // True only when refresh is not suspended and the session is neither loading from the
            // host nor reading from the device.
            return !IsRefreshSuspended && !Session.Instance.IsLoadingFromHost && !Session.Instance.IsReadingFromDevice;
        }

        /// <summary>
        /// Detaches from the static event and the session events, then from the products active on
        /// both sides at this moment. Only the programs that are current right now lose their
        /// handlers.
        /// </summary>
        public virtual void Dispose()
        {
            OnRefreshAll -= OnRefreshAllHandler;
            Session.Instance.ProductActivated -= this.OnProductActivated;
            Session.Instance.DisableUIRefreshEvent -= this.OnDisableUIRefreshEvent;
            Session.Instance.EnableUIRefreshEvent -= this.OnEnableUIRefreshEvent;
            WinSession.Instance.ReadCompleted -= OnReadCompletedHandler;
            WinSession.Instance.ConnectCompleted -= OnConnectCompletedHandler;
            Session.Instance.HostLoaded -= OnHostLoaded;
            DetachListeners(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// EarSide.NO_EARS detaches nothing, and Both recurses into Left and Right. Only handlers on
        /// the product's current program are removed, so a program replaced while detached keeps
        /// whatever handlers it had.
        /// </summary>
        private void DetachListeners(EarSide side)
        {
            switch (side)
            {
                case EarSide.NO_EARS:
                    break;
                case EarSide.BOTH_EARS:
                    DetachListeners(EarSide.LEFT_EAR);
                    DetachListeners(EarSide.RIGHT_EAR);
                    break;
                default:
                    // Mirrors SubscribeToEvents(side): left or right handlers are picked by the
                    // product's EarSide.
                    ActiveProduct curProduct = Session.Instance.GetActiveProduct(side);
                    if (curProduct != null)
                    {
                        curProduct.CurrentProgramChanged -= OnCurrentProgramChanged;
                        curProduct.PropertyChanged -= OnProductPropertyChanged;
                        if (curProduct.CurrentProgram != null)
                        {
                            if (curProduct.EarSide == EarSide.LEFT_EAR)
                            {
                                curProduct.CurrentProgram.PropertyChanged -= LeftProgramPropertyChanged;
                                curProduct.CurrentProgram.FittedEventHandler -= OnLeftProgramFittedEventHandler;
                            }
                            if (curProduct.EarSide == EarSide.RIGHT_EAR)
                            {
                                curProduct.CurrentProgram.PropertyChanged -= RightProgramPropertyChanged;
                                curProduct.CurrentProgram.FittedEventHandler -= OnRightProgramFittedEventHandler;
                            }
                        }
                    }
                    break;
            }

        }

        private void OnRefreshAllHandler(object sender, EventArgs e)
        {
            // RefreshAll passes the property name as the sender, so it is read back by cast; a
            // non-string sender yields a null name. The right side is refreshed before the left.
            string propertyName = sender as string;
            RefreshSide(EarSide.RIGHT_EAR, propertyName);
            RefreshSide(EarSide.LEFT_EAR, propertyName);
        }

        protected virtual void OnProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CanPerformRefresh()) return;
            // Only these three product properties cause a refresh. The literals match
            // PropertyNameKeys.AvailablePrograms, IsFitted and State, and the name is forwarded as
            // the refresh key.
            if (e.PropertyName == "AvailablePrograms" || e.PropertyName == "IsFitted" || e.PropertyName == "State")
            {
                ActiveProduct activeProduct = sender as ActiveProduct;
                RefreshSide(activeProduct.EarSide, e.PropertyName);
            }
        }

        protected virtual void OnCurrentProgramChanged(object sender, EventArgs<Program, Program> e)
        {
            ActiveProduct curProduct = sender as ActiveProduct;
            if (curProduct == null) return;

            // A null e is tolerated; then only the new program is wired.
            Program oldProgram = e != null ? e.OldValue : null;
            Program newProgram;
            // The new program is read from the session, not from e, so it is the product's current
            // program at the moment the handler runs.
            newProgram = RetrieveCurrentProgram(curProduct.EarSide);
            // Handlers move from the old program to the new one before the refresh gate. This
            // keeps the wiring right even while refresh is suspended or the session is loading or
            // reading.
            if (oldProgram != null)
            {
                if (curProduct.EarSide == EarSide.LEFT_EAR)
                {
                    oldProgram.PropertyChanged -= LeftProgramPropertyChanged;
                    oldProgram.FittedEventHandler -= OnLeftProgramFittedEventHandler;
                }
                if (curProduct.EarSide == EarSide.RIGHT_EAR)
                {
                    oldProgram.PropertyChanged -= RightProgramPropertyChanged;
                    oldProgram.FittedEventHandler -= OnRightProgramFittedEventHandler;
                }
            }
            if (newProgram != null)
            {
                if (curProduct.EarSide == EarSide.LEFT_EAR)
                {
                    newProgram.PropertyChanged += LeftProgramPropertyChanged;
                    newProgram.FittedEventHandler += OnLeftProgramFittedEventHandler;
                }
                if (curProduct.EarSide == EarSide.RIGHT_EAR)
                {
                    newProgram.PropertyChanged += RightProgramPropertyChanged;
                    newProgram.FittedEventHandler += OnRightProgramFittedEventHandler;
                }
            }
            // The refresh itself is skipped when blocked; it reports the switch with the
            // CurrentProgram key.
            if (!CanPerformRefresh()) return;
            RefreshSide(curProduct.EarSide, PropertyNameKeys.CurrentProgram);
        }


        /// <summary>
        /// Fitting events from the program on either side are reported with the IsFitted key for
        /// that side.
        /// </summary>
        private void OnLeftProgramFittedEventHandler(object sender, EventArgs e)
        {
            if (!CanPerformRefresh()) return;
            RefreshSide(EarSide.LEFT_EAR, PropertyNameKeys.IsFitted);
        }

        private void OnRightProgramFittedEventHandler(object sender, EventArgs e)
        {
            if (!CanPerformRefresh()) return;
            RefreshSide(EarSide.RIGHT_EAR, PropertyNameKeys.IsFitted);
        }

        /// <summary>
        /// Program property names are forwarded unchanged as the refresh key. The side comes from
        /// which handler was attached, not from the sender.
        /// </summary>
        private void LeftProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CanPerformRefresh()) return;
            RefreshSide(EarSide.LEFT_EAR, e.PropertyName);
        }

        private void RightProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CanPerformRefresh()) return;
            RefreshSide(EarSide.RIGHT_EAR, e.PropertyName);
        }

        private void OnDisableUIRefreshEvent(object sender, EventArgs e)
        {
            // The sender must be a boxed EarSide, or the unboxing cast throws. Handlers are
            // removed without a refresh, so the page keeps its last state until refresh is enabled
            // again.
            EarSide side = (EarSide)sender;
            if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
            {
                DetachListeners(EarSide.RIGHT_EAR);
            }
            if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
            {
                DetachListeners(EarSide.LEFT_EAR);
            }
        }

        private void OnEnableUIRefreshEvent(object sender, EventArgs e)
        {
            // Re-attaches handlers and refreshes each affected side with the CurrentProgram key,
            // without checking CanPerformRefresh, so the page catches up on changes made while
            // detached. Example: a sender of BOTH_EARS runs both blocks, right side first.
            EarSide side = (EarSide)sender;
            if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
            {
                SubscribeToEvents(EarSide.RIGHT_EAR);
                RefreshSide(EarSide.RIGHT_EAR, PropertyNameKeys.CurrentProgram);
            }
            if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
            {
                SubscribeToEvents(EarSide.LEFT_EAR);
                RefreshSide(EarSide.LEFT_EAR, PropertyNameKeys.CurrentProgram);
            }
        }

        private void OnProductActivated(object sender, EventArgs e)
        {
            // Attaches to the newly active product for the affected sides before any refresh, so
            // its later program changes are heard. The refresh passes the received side unchanged,
            // which may be BOTH_EARS.
            EarSide side = (EarSide)sender;
            if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
            {
                SubscribeToEvents(EarSide.RIGHT_EAR);
            }
            if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
            {
                SubscribeToEvents(EarSide.LEFT_EAR);
            }
            if (!CanPerformRefresh()) return;
            RefreshSide(side, PropertyNameKeys.ActiveProduct);
        }

        public bool OkayToProcessLink()
        {
            // Do not change links if
            if (!WinSession.Instance.IsUILinked ||  // Must be UI Linked
                Session.Instance.ActiveProductLeft == null ||  // Left and right must exist in order to be linked.
                Session.Instance.ActiveProductRight == null)
            {
                return false;
            }
            return true;
        }

        private void OnReadCompletedHandler(object sender, EventArgs<CommunicationStatusMessage> e)
        {
            // Completion of a device read, a connect or a host load refreshes both sides with the
            // ActiveProduct key without checking CanPerformRefresh, so IsRefreshSuspended does not
            // block these three.
            RefreshSide(EarSide.BOTH_EARS, FittingSubPage.PropertyNameKeys.ActiveProduct);
        }

        private void OnConnectCompletedHandler(object sender, EventArgs<CommunicationStatusMessage> e)
        {
            RefreshSide(EarSide.BOTH_EARS, FittingSubPage.PropertyNameKeys.ActiveProduct);
        }

        private void OnHostLoaded(object sender, EventArgs e)
        {
            RefreshSide(EarSide.BOTH_EARS, FittingSubPage.PropertyNameKeys.ActiveProduct);
        }
    }
}
