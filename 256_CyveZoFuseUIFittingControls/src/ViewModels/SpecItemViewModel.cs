/*
 * Shows a product's specifications filtered by a specification-type preference. The constructor
 * checks its dependencies and registers design-time or run-time strings with the base view model.
 * Initialize then copies the session preference stored under SpecsPreferenceKey, resets the copy
 * to its default value and loads the matching specifications. After that, each PropertyChanged on
 * the copied preference re-runs FilterAndLoadProductInfo, which replaces SpecItems with the
 * specifications of the selected type so that bindings on the dependency properties refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    public class SpecItemViewModel : BaseViewModel
    {
        #region localDataMembers
        private readonly ISession _Session;
        private readonly IStringServiceManager _StrSvcMgr;
        /// <summary>
        /// Key passed to ISession.FindPreference to fetch the preference whose value selects which
        /// specification type is listed.
        /// </summary>
        private const string SpecsPreferenceKey = "SpecType";
        #endregion
        #region DependencyProperties
        /// <summary>
        /// Registered as dependency properties so a WPF view can bind to them; each defaults to
        /// null until the constructor or Initialize sets it.
        /// </summary>
        public static readonly DependencyProperty BindedProductProperty = DependencyProperty.Register("BindedProduct", typeof(CyveZo.Fuse.DomainSupport.Product), typeof(SpecItemViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty SpecPrefProperty = DependencyProperty.Register("SpecPref", typeof(CyveZo.Fuse.DomainSupport.PreferenceEnum), typeof(SpecItemViewModel), new PropertyMetadata(null));
        /// <summary>
        /// Each filter run replaces the whole list rather than changing it in place, so the
        /// property system sees a new value every time.
        /// </summary>
        public static readonly DependencyProperty SpecItemsProperty = DependencyProperty.Register("SpecItems", typeof(List<Specification>), typeof(SpecItemViewModel), new PropertyMetadata(null));
        #endregion

        #region wrappedProperties
        public CyveZo.Fuse.DomainSupport.Product BindedProduct
        {
            get { return (CyveZo.Fuse.DomainSupport.Product)GetValue(BindedProductProperty); }
            set { SetValue(BindedProductProperty, value); }
        }

        public CyveZo.Fuse.DomainSupport.PreferenceEnum SpecPref
        {
            get { return (PreferenceEnum)GetValue(SpecPrefProperty); }
            set { SetValue(SpecPrefProperty, value); }
        }

        public List<Specification> SpecItems
        {
            get { return (List<Specification>)GetValue(SpecItemsProperty); }
            set { SetValue(SpecItemsProperty, value); }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Outside design mode, the null string manager and product make the validation below
        /// throw, so this constructor completes only in a designer.
        /// </summary>
        public SpecItemViewModel() : this(Domain.Session.Instance, null, null, null) { }

        /// <summary>
        /// Outside design mode the arguments are checked in the order session, strSvcMgr, product,
        /// and the first null one raises ArgumentNullException before any field is set.
        /// </summary>
        public SpecItemViewModel(ISession session, IStringServiceManager strSvcMgr, IProduct product, DelegateCommand closeCommand)
            : base(strSvcMgr, closeCommand)
        {
            #region object validation
            if (!IsInDesignMode)
            {
                if (session == null)
                {
                    throw new ArgumentNullException("You must provide an ISession instance.");
                }
                else if (strSvcMgr == null)
                {
                    throw new ArgumentNullException("You must provide an IStringServiceManager instance.");
                }
                else if (product == null)
                {
                    throw new ArgumentNullException("You must provide an IProduct instance.");
                }

                this._Session = session;
                this._StrSvcMgr = strSvcMgr;
                // The cast requires the supplied IProduct to be a DomainSupport.Product; any other
                // implementation raises InvalidCastException here.
                this.BindedProduct = (CyveZo.Fuse.DomainSupport.Product)product;

                InitializeRunTimeFields();
            }
            else
            {
                InitializeDesignFields();
            }
            #endregion
            // Runs in both modes, after the string table for that mode has been registered.
            Initialize();
        }
        #endregion

        #region Private Methods

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }
        private void Initialize()
        {
            // The result is cast directly, so an object of another type throws
            // InvalidCastException; a null result skips all setup and leaves SpecItems null.
            var pref = (PreferenceEnum)_Session.FindPreference(SpecsPreferenceKey);
            if (pref != null)
            {
                // The view works on the object returned by Utils.Clone, and the handler is
                // attached to that object rather than to the one the session returned.
                SpecPref = Utils.Clone(pref) as PreferenceEnum;
                if (SpecPref != null)
                {
                    SpecPref.PropertyChanged += SpecPref_PropertyChanged;
                    // The handler is hooked first, so if setting Value raises PropertyChanged the
                    // list also loads through it; the call below loads the list for the default
                    // value either way.
                    SpecPref.Value = SpecPref.DefaultValue;
                    FilterAndLoadProductInfo(SpecPref.DefaultValue);
                }
            }
        }
        #endregion

        #region Event Handlers

        private void SpecPref_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on the preference reloads the list from its current Value, not
            // only a change to Value itself; for example, switching Value from a type with ID 1 to
            // one with ID 2 rebuilds SpecItems with only the type-2, non-test specifications.
            if (sender != null)
            {
                var pref = (PreferenceEnum)sender;
                if (pref != null)
                {
                    FilterAndLoadProductInfo(pref.Value);
                }
            }
        }
        #endregion

        #region Private Methods
        private void FilterAndLoadProductInfo(PreferenceValue valueSelected)
        {
            try
            {
                // If the product, its specification collection or the selected value is null,
                // SpecItems keeps its previous contents.
                if (BindedProduct != null && BindedProduct.Specifications != null && valueSelected != null)
                {
                    // Keeps only specifications whose SpecType equals the selected preference
                    // value's ID and that are not test-mode entries; query execution is deferred
                    // until ToList() runs it.
                    var specs = from Specification spec in BindedProduct.Specifications
                                where valueSelected.ID == spec.SpecType && spec.IsTestModeSpec == false
                                select spec;

                    // When no specification matches the chosen standard, ToList() gives an empty
                    // list, so the view shows no entries for the standard picked before.
                    SpecItems = specs.ToList<Specification>();
                }
            }
            catch (Exception exc)
            {
                // An error while building the list is wrapped in a DFuseException with
                // Intermediate severity and passed to ExceptionHandler instead of propagating;
                // SpecItems keeps its previous value because the assignment never ran.
                ExceptionHandler.HandleException(new DFuseException("Product Spec load Error: " + exc.Message, ExceptionSeverity.Intermediate, 0, exc));
            }
        }
        #endregion
        #region DesignTimeStringIDs
        /// <summary>
        /// Key and caption pairs registered through AddStrings when IsInDesignMode is true; each
        /// caption is fixed English text shown in the designer.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Product Specifications"));
            public static readonly Tuple<string, ObjectName> Standard = new Tuple<string, ObjectName>("Standard", new ObjectName(-1, "Standard"));
            public static readonly Tuple<string, ObjectName> ProductName = new Tuple<string, ObjectName>("ProductName", new ObjectName(-1, "Product Name"));
            public static readonly Tuple<string, ObjectName> Specification = new Tuple<string, ObjectName>("Specification", new ObjectName(-1, "Standard"));
            public static readonly Tuple<string, ObjectName> Measurement = new Tuple<string, ObjectName>("Measurement", new ObjectName(-1, "Measurement"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "RightEar"));
            public static readonly Tuple<string, ObjectName> Close = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Close"));
        }
        #endregion
        #region RunTimeStringIDs
        /// <summary>
        /// String identifiers registered through AddStrings at run time, in place of the
        /// design-time captions.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Title = "3897";
            public const string Standard = "3898";
            public const string ProductName = "215";
            public const string Specification = "3893";
            public const string Measurement = "3894";
            public const string Unit = "3895";
            public const string Close = "2874";
        }
        #endregion
    }
}
