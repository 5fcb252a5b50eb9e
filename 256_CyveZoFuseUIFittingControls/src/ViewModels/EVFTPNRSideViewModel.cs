using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.ADLDataManager;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
  public class EVFTPNRSideViewModel : BaseViewModel
  {

    #region Dependency Properties

    /// <summary>
    /// Identifies the Classifiers dependency property.
    /// </summary>
    public static readonly DependencyProperty ClassifiersProperty = DependencyProperty.Register("Classifiers", typeof(ObservableCollection<ClassifierData>), typeof(EVFTPNRSideViewModel), new PropertyMetadata(null));
    /// <summary>
    /// Identifies the ResetOptionsList dependency property.
    /// </summary>
    public static readonly DependencyProperty ResetOptionsListProperty = DependencyProperty.Register("ResetOptionsList", typeof(ResetComboItems), typeof(EVFTPNRSideViewModel), new PropertyMetadata(null));
    /// <summary>
    /// Identifies the PNRFeature dependency property.
    /// </summary>
    public static readonly DependencyProperty PNRFeatureProperty = DependencyProperty.Register("PNRFeature", typeof(Feature), typeof(EVFTPNRSideViewModel), new PropertyMetadata(null));
    /// <summary>
    /// Identifies the CanReset dependency property.
    /// </summary>
    public static readonly DependencyProperty CanResetProperty = DependencyProperty.Register("CanReset", typeof(bool), typeof(EVFTPNRSideViewModel), new PropertyMetadata(true));

    #endregion

    #region fields

    private readonly ISession _Session;
    private readonly EarSide _Side;
    private readonly IStringServiceManager _StrService;
    private readonly EVFTType _EvftType;
    private string _CurrentFeatureID;
    private ClassifierHandleTypes _ClassiferHandleType;
    private bool _IsResetInProgress;
    private string _TransactionName;
    private string _UndoStackName;
    private Dictionary<string, Feature> _RollBackStorage = null;
    private string _SavedStackName = string.Empty;
    #endregion

    public event EventHandler<CyveZo.Fuse.Common.EventArgs<ClassifierData>> ClassifierDataChanged;

    public event EventHandler<CyveZo.Fuse.Common.EventArgs<ResetOptions>> ClassifierResetChanged;

    public event EventHandler<CyveZo.Fuse.Common.EventArgs<Feature>> PNRFeatureChanged;

    public bool CanChangeDataPerEnvironment
    {
      get;
      private set;
    }

    #region Constructor

    /// <summary>
    /// ONLY USED FOR THE SAKE OF XAML DESIGNER
    /// </summary>
    public EVFTPNRSideViewModel()
      : this(EarSide.RIGHT_EAR, EVFTType.PNR, null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EVFTPNRSideViewModel"/> class.
    /// </summary>
    /// <param name="side">The ear side.</param>
    /// <param name="type">The EVFT type.</param>
    /// <param name="session">The session.</param>
    /// <param name="stringService">The string service.</param>
    public EVFTPNRSideViewModel(EarSide side, EVFTType type, ISession session, IStringServiceManager stringService)
      : base(stringService, null)
    {

      if (!this.IsInDesignMode)
      {
        // Each instance handles exactly one ear. Both and None are rejected. These checks are
        // skipped in design mode, where the session and string service are null.
        if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
        {
          throw new ArgumentException("EVFTPNRSideViewModel only accepts the EarSide as either EarSide.LeftEar or EarSide.RightEar");
        }

        if (session == null)
        {
          throw new ArgumentNullException("You must provide an ISession instance.");
        }

        if (stringService == null)
        {
          throw new ArgumentNullException("You must provide an IStringServiceManager instance.");
        }
      }

      _Session = session;
      _Side = side;
      _StrService = stringService;
      _EvftType = type;
      _IsResetInProgress = false;
      CanChangeDataPerEnvironment = false;
      CanReset = false;

      // With EVFTType.Undefined no feature ID, transaction or stack name is set. Resets to defaults are
      // then skipped, and the undo calls get null names.
      if (_EvftType != EVFTType.Undefined)
      {
        if (_EvftType == EVFTType.PNR)
        {
          _CurrentFeatureID = "EVFT.PNR.GainDepths";
          _TransactionName = _Side == EarSide.RIGHT_EAR ? "Change Right EVFT2PNR" : "Change Left EVFT2PNR";
          _UndoStackName = "EVFT2PNR Undo Stack";
        }
        else
        {
          _CurrentFeatureID = "EVFT.Volume.GainDepths";
          _TransactionName = _Side == EarSide.RIGHT_EAR ? "Change Right EVFT" : "Change Left EVFT";
          _UndoStackName = "EVFT Undo Stack";
        }
      }

      if (this.IsInDesignMode)
      {
        InitializeDesignFields();
      }
      else
      {
        InitializeRunTimeFields();
      }

      // Refresh all page properties from the current state of the domain
      // object graph.
      RefreshFromDomain();
    }
    #endregion Constrcutor

    /// <summary>
    /// Gets or sets the classifiers.
    /// </summary>
    /// <value>The classifiers.</value>
    public ObservableCollection<ClassifierData> Classifiers
    {
      get
      {
        return (ObservableCollection<ClassifierData>)GetValue(ClassifiersProperty);
      }
      set
      {
        base.SetValue(ClassifiersProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the reset options list.
    /// </summary>
    /// <value>The reset options list.</value>
    public ResetComboItems ResetOptionsList
    {
      get
      {
        return (ResetComboItems)GetValue(ResetOptionsListProperty);
      }
      set
      {
        base.SetValue(ResetOptionsListProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the PNR Feature.
    /// </summary>
    /// <value>The PNR feature.</value>
    public Feature PNRFeature
    {
      get
      {
        return (Feature)GetValue(PNRFeatureProperty);
      }
      set
      {
        base.SetValue(PNRFeatureProperty, value);
      }
    }

    public bool CanReset
    {
      get
      {
        return (bool)GetValue(CanResetProperty);
      }
      set
      {
        base.SetValue(CanResetProperty, value);
      }
    }

    #region Methods

    /// <summary>
    /// This puts back the NoiseTracker, EVFT.Mode and current gain-depth features cached by the
    /// last refresh. It only overwrites keys that were cached, and it does nothing when there is no
    /// cache or no environment with features. The cache is filled only in PNR mode, so in volume
    /// mode this call does nothing.
    /// </summary>
    public void RollBackChanges()
    {
      if (_RollBackStorage == null ||       // Has cached data
          _RollBackStorage.Count == 0)   // cached data is empty
      {
        return;
      }

      Domain.Environment currEnvironment = GetCurrentEnvironement();
      if (currEnvironment == null ||     // has env
          currEnvironment.Features == null ||  // has features
          currEnvironment.Features.Count == 0) // featues are not empty
      {
        return;
      }

      // We are only replacing the features that we have
      // cached.
      foreach (string key in _RollBackStorage.Keys)
      {
        currEnvironment.Features[key] = _RollBackStorage[key];
      }
    }
    /// <summary>
    /// Refreshes the values on this page from the current state of the domain 
    /// object graph.
    /// </summary>
    public void RefreshFromDomain()
    {
      // A refresh does nothing while there is no session or no active product for this ear.
      if (_Session != null && _Session.GetActiveProduct(_Side) != null)
      {
        Intitialize();
        InitializeResetComboItem();
      }
    }

    /// <summary>
    /// Changes the classifiers data.
    /// </summary>
    /// <param name="data">The classifier data.</param>
    public void ChangeClassifierData(ClassifierData data)
    {
      if (Classifiers != null)
      {
        foreach (ClassifierData clsModel in Classifiers)
        {
          // is there a common value
          if (clsModel.IDs.Count(id => data.IDs.Contains(id)) > 0)
          {
            if (clsModel.Value != data.Value)
            {
              clsModel.Value = data.Value;
            }
          }
        }
      }
    }

    public void HandleEVFTResetChanges(ResetOptions selectedOption)
    {

      UndoRedo.StackName = _UndoStackName;
      // The whole reset runs as one undo transaction on this view's named stack, so a single undo
      // reverses every classifier change it makes. The transaction is always closed in the finally
      // block, whatever the outcome, including when the option is not recognised and an exception
      // is thrown.
      bool undoTransactionCreated = UndoRedo.StartTransaction(_TransactionName);
      try
      {
        // This flag stops OnClassifier_PropertyChanged from raising ClassifierDataChanged for each
        // value the reset changes. Without it, every reset classifier would be reported as a
        // separate user edit. The flag is cleared in the finally block.
        _IsResetInProgress = true;
        switch (selectedOption)
        {
          case ResetOptions.ResetToZero:
            // call the data manager with the classifier view models
            EVFTDataHelper.ResetClassifiersToZero(Classifiers);
            break;
          case ResetOptions.ResetToDefaults:
            Domain.Environment environment = GetCurrentEnvironement();
            // Resetting to defaults needs an active environment and a known EVFT type. If either
            // is missing, the switch ends without changing anything, but the empty undo
            // transaction is still started and ended.
            if (environment == null || _EvftType == EVFTType.Undefined)
            {
              break;
            }

            if (_EvftType == EVFTType.PNR)
            {
              EVFTDataHelper.ResetPNRClassifiersToDefault(environment, _CurrentFeatureID);
            }
            else
            {
              EVFTDataHelper.ResetVolClassifiersToDefault(_Session.Audiograms[_Side], environment, _CurrentFeatureID, _ClassiferHandleType);
            }

            break;
          // ResetToNone is the empty entry at the top of the combo box and changes nothing.
          case ResetOptions.ResetToNone:
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
      finally
      {
        _IsResetInProgress = false;
        UndoRedo.EndTransaction(undoTransactionCreated);
      }

    }
    /// <summary>
    /// Initializes the fields that are used for the XAML design-time window.
    /// </summary>
    private void InitializeDesignFields()
    {
      AddStrings(typeof(DesignTimeStringIDs));
    }

    /// <summary>
    /// Initializes the fields that are populated at runtime by the Page 
    /// object instead of the XAML.
    /// </summary>
    private void InitializeRunTimeFields()
    {
      AddStrings(typeof(RunTimeStringIDs));
    }

    /// <summary>
    /// Clears the classifiers.
    /// </summary>
    private void ClearClassifiers()
    {
      // Event handlers are detached before each classifier is disposed, so disposed items no
      // longer raise events into this view model.
      if (Classifiers != null)
      {
        foreach (var clsData in Classifiers)
        {
          clsData.PropertyChanged -= OnClassifier_PropertyChanged;
          clsData.Dispose();
        }
        Classifiers.Clear();
      }
    }
    private void CacheCurrentFeatureValues()
    {
      // Cache the current values of the features. 
      // If REset to None or Reset to ZERO is called on the PNR.
      // we need to Rollback all the values changed.
      Domain.Environment currEnvironment = GetCurrentEnvironement();
      if (currEnvironment == null ||     // has env
          currEnvironment.Features == null ||  // has features
          currEnvironment.Features.Count == 0) // featues are not empty
      {
        return;
      }

      // The cache is recreated on every refresh, so a rollback returns the values from the latest
      // refresh, not the first one. It holds clones, so later edits to the live features do not
      // change the cached copies.
      _RollBackStorage = new Dictionary<string, Feature>(3);
      if (currEnvironment.Features.ContainsKey("NoiseTracker"))
      {
        Feature noiseTrackerCopy = currEnvironment.Features["NoiseTracker"];
        _RollBackStorage["NoiseTracker"] = noiseTrackerCopy.Clone() as Feature;
      }
      if (currEnvironment.Features.ContainsKey("EVFT.Mode"))
      {
        Feature evftModeFeatCopy = currEnvironment.Features["EVFT.Mode"];
        _RollBackStorage["EVFT.Mode"] = evftModeFeatCopy.Clone()
                                                         as Feature;
      }
      if (currEnvironment.Features.ContainsKey(_CurrentFeatureID))
      {
        EVFT evftFeatCopy = currEnvironment.Features[_CurrentFeatureID]
                                              as EVFT;
        // An "as EVFT" cast gives null when the feature is not an EVFT, and Clone would then throw
        // on that null.
        _RollBackStorage[_CurrentFeatureID] = evftFeatCopy.Clone()
                                                          as Feature;
      }
    }
    /// <summary>
    /// Intitializes the specified side.
    /// </summary>
    private void Intitialize()
    {
      ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
      if (activeProduct != null
          && activeProduct.CurrentProgram != null
          && activeProduct.CurrentProgram.Environment != null
          && activeProduct.CurrentProgram.Environment.Features != null)
      {
        // The feature values are cached before SynchronizePnrEVFT runs, so a rollback returns the
        // values as they were before that synchronisation.
        if (_EvftType == EVFTType.PNR)
        {
          //save current feature val
          CacheCurrentFeatureValues();
        }
        if (_EvftType == EVFTType.PNR)
        {
          EVFTDataHelper.SynchronizePnrEVFT(activeProduct.CurrentProgram.Environment);
          // The indexer is used without a ContainsKey check. If the environment has no
          // NoiseTracker feature, this line depends on what the Features indexer does with a
          // missing key.
          PNRFeature = activeProduct.CurrentProgram.Environment.Features["NoiseTracker"];
          if (PNRFeature != null)
          {
            // Only a NoiseTracker feature that offers a "PerEnv" value allows gains to be set per
            // environment in PNR mode. In that case CanReset follows whether "PerEnv" is the value
            // currently selected.
            if (PNRFeature.Values.ContainsKey("PerEnv"))
            {
              CanChangeDataPerEnvironment = true;
              CheckAndSetCanReset(PNRFeature);
            }
            // The handler is removed before it is added so that repeated refreshes never attach it
            // twice, as with the classifier handlers further down.
            PNRFeature.PropertyChanged -= OnFeature_PropertyChanged;
            PNRFeature.PropertyChanged += OnFeature_PropertyChanged;
          }
        }
        else if (activeProduct.CurrentProgram.Environment.Features["EVFT.Mode"] != null)
        {
          EVFTDataHelper.SynchronizeEVFTPnr(activeProduct.CurrentProgram.Environment, false);
        }
        // In volume mode the classifiers are always shown. In PNR mode they are shown only when
        // the per-environment check above succeeded.
        if (CanChangeDataPerEnvironment || _EvftType == EVFTType.Volume)
        {
          CanChangeDataPerEnvironment = true;
          if (_EvftType == EVFTType.Volume)
          {
            CanReset = true;
          }
          _ClassiferHandleType = activeProduct.ProductStore.ClassifierHandles;
          List<ClassifierData> classifierModel = EVFTDataHelper.GetClassifierData(activeProduct.CurrentProgram.Environment,
                                                                        _ClassiferHandleType, _StrService, _CurrentFeatureID, _Side);
          if (Classifiers == null)
          {
            Classifiers = new ObservableCollection<ClassifierData>();
          }
          else
          {
            ClearClassifiers();
          }

          foreach (ClassifierData clsModel in classifierModel)
          {
            // The handler is removed before it is added so that it is never attached twice to the
            // same classifier.
            clsModel.PropertyChanged -= OnClassifier_PropertyChanged;
            clsModel.PropertyChanged += OnClassifier_PropertyChanged;

            Classifiers.Add(clsModel);
          }

          Feature micEnabledFeature = activeProduct.CurrentProgram.Environment.Features.ContainsKey("TSG.MicEnabled") ?
                                        activeProduct.CurrentProgram.Environment.Features["TSG.MicEnabled"] : null;
          // Where TSG.MicEnabled exists, its value replaces whatever CanReset was set to earlier,
          // including the PNR "PerEnv" result. Resetting then also requires at least one enabled
          // classifier. For example, with the microphone enabled and no enabled classifiers,
          // CanReset ends up false.
          if (micEnabledFeature != null)
          {
            CanReset = (bool)(micEnabledFeature.Value);
          }
          CanReset = this.CanReset && classifierModel.Any(classifier => classifier.Enabled);
        }
      }
    }

    private void CheckAndSetCanReset(Feature pnrFeature)
    {
      if (pnrFeature.Values.ContainsKey("PerEnv"))
      {
        FeatureValue pnrValue = pnrFeature.Value as FeatureValue;
        if (pnrValue != null)
        {
          CanReset = pnrValue.FeatureValueId == "PerEnv";
        }
      }
    }
    /// <summary>
    /// Handles the PropertyChanged event of the OnFeature control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void OnFeature_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender != null && e.PropertyName == "Value")
      {
        Feature feature = (Feature)sender;
        if (PNRFeatureChanged != null && feature != null)
        {
          // The EVFT mode is synchronised with PNR before listeners are told about the change.
          // This only happens when PNRFeatureChanged has subscribers.
          SyncEVFTMode();
          // Handlers are raised on the main thread. Invoke blocks the calling thread until they
          // have run.
          if (!ThreadManager.MainThread.CheckAccess())
          {
            ThreadManager.MainThread.Invoke(PNRFeatureChanged,
              new object[] { this, new CyveZo.Fuse.Common.EventArgs<Feature>(feature) });
          }
          else
          {

            PNRFeatureChanged(this, new CyveZo.Fuse.Common.EventArgs<Feature>(feature));
          }

          // PNRFeature is only subscribed in PNR mode, so this check repeats the mode condition.
          if (_EvftType == EVFTType.PNR)
          {
            CheckAndSetCanReset(feature);
          }
        }
      }
    }

    private void SyncEVFTMode()
    {
      EVFT2AndPNRManager.SyncEVFTWithPNR(GetCurrentEnvironement(), false);
    }

    /// <summary>
    /// Called when [classifier property changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnClassifier_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender != null && e.PropertyName == "Value" && _IsResetInProgress == false)
      {
        var classifierData = (ClassifierData)sender;
        if (ClassifierDataChanged != null)
        {
          if (!ThreadManager.MainThread.CheckAccess())
          {
            ThreadManager.MainThread.Invoke(ClassifierDataChanged,
              new object[] { this, new CyveZo.Fuse.Common.EventArgs<ClassifierData>(classifierData) });
          }
          else
          {

            ClassifierDataChanged(this, new CyveZo.Fuse.Common.EventArgs<ClassifierData>(classifierData));
          }
        }
      }
    }

    /// <summary>
    /// Initializes the reset combo item.
    /// </summary>
    private void InitializeResetComboItem()
    {
      // The first entry has no text and stands for "no reset". It is selected by default, and the
      // list is put back to it after a reset.
      ResetOptionsList = new ResetComboItems();
      ResetOptionsList.Values.Add(new ResetComboItem(null, ResetOptions.ResetToNone));
      ResetOptionsList.Values.Add(new ResetComboItem(GetString(RunTimeStringIDs.ResetToDefaults), ResetOptions.ResetToDefaults));
      ResetOptionsList.Values.Add(new ResetComboItem(GetString(RunTimeStringIDs.ResetToZero), ResetOptions.ResetToZero));
      ResetOptionsList.SelectedValue = ResetOptionsList.Values[0];
      ResetOptionsList.PropertyChanged -= ResetOptionsList_PropertyChanged;
      ResetOptionsList.PropertyChanged += ResetOptionsList_PropertyChanged;
    }

    /// <summary>
    /// Handles the PropertyChanged event of the ResetOptionsList control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void ResetOptionsList_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The reset runs only when the selected item changes, and a null selection is ignored.
      // Setting the selection back to the first item runs the reset once more, with ResetToNone.
      if (e.PropertyName.Equals(ResetComboItems.SelectedValueArgs.PropertyName) == true &&
        ResetOptionsList.SelectedValue != null)
      {
        HandleEVFTResetChanges(ResetOptionsList.SelectedValue.Option);
        if (ClassifierResetChanged != null)
        {
          if (!ThreadManager.MainThread.CheckAccess())
          {
            ThreadManager.MainThread.Invoke(ClassifierResetChanged,
              new object[] { this, new CyveZo.Fuse.Common.EventArgs<ResetOptions>(ResetOptionsList.SelectedValue.Option) });
          }
          else
          {

            ClassifierResetChanged(this, new CyveZo.Fuse.Common.EventArgs<ResetOptions>(ResetOptionsList.SelectedValue.Option));
            ResetOptionsList.SelectedValue = ResetOptionsList.Values[0];
          }
        }
      }
    }

    private Domain.Environment GetCurrentEnvironement()
    {
      Domain.Environment env = null;
      ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
      if (activeProduct != null
          && activeProduct.CurrentProgram != null
          && activeProduct.CurrentProgram.Environment != null)
      {
        env = activeProduct.CurrentProgram.Environment;
      }
      return (env);
    }
    /// <summary>
    /// Clears all undo actions out of the undo/redo stack, if the name of the 
    /// stack matches our Undo Stack name.
    /// </summary>
    private void ClearUndoStack(bool clearStackName)
    {
      // Clear the stack if it matches our stack name.
      if (string.Equals(UndoRedo.StackName, _UndoStackName))
      {
        UndoRedo.ClearStack();
      }

      // Reset the stack name if requested.
      if (clearStackName)
      {
        UndoRedo.StackName = null;
      }
    }

    /// <summary>
    /// Releases the resources used by the <see cref="EVFTPNRSideViewModel"/>.
    /// </summary>
    public void Dispose()
    {
      base.Dispose();

      // Clear the classifiers.
      ClearClassifiers();

      // Release the binding on the Combo box.
      if (ResetOptionsList != null)
      {
        ResetOptionsList.PropertyChanged -= ResetOptionsList_PropertyChanged;
        ResetOptionsList.Values.Clear();
        ResetOptionsList = null;
      }

      if (PNRFeature != null)
      {
        PNRFeature.PropertyChanged -= OnFeature_PropertyChanged;
      }

      // Dispose clears the undo stack and also resets the stack name to null.
      ClearUndoStack(true);
      // All external subscribers are removed so that listeners do not keep this view model alive
      // after disposal.
      ClassifierDataChanged = null;
      ClassifierResetChanged = null;
      PNRFeatureChanged = null;
    }

    #endregion Methods

    #region Nested Types
    /// <summary>
    /// This structure contains string IDs used in the program text 
    /// resources that are ONLY required for the XAML design window. 
    /// This allows the demo/design code to behave exactly as it would at runtime.
    /// </summary>
    internal static class DesignTimeStringIDs
    {
      public static readonly Tuple<string, ObjectName> ResetTo = new Tuple<string, ObjectName>("ResetTo", new ObjectName(-1L, "Resetto ..."));
      public static readonly Tuple<string, ObjectName> ResetToDefaults = new Tuple<string, ObjectName>("ResetToDefaults", new ObjectName(-1L, "Defaults"));
      public static readonly Tuple<string, ObjectName> ResetToZero = new Tuple<string, ObjectName>("ResetToZero", new ObjectName(-1L, "Zero"));
      public static readonly Tuple<string, ObjectName> Max = new Tuple<string, ObjectName>("Max", new ObjectName(-1L, "Max"));
      public static readonly Tuple<string, ObjectName> Min = new Tuple<string, ObjectName>("Min", new ObjectName(-1L, "Min"));
    }

    /// <summary>
    /// This structure contains string IDs used in the program text 
    /// resources that are required at runtime.
    /// </summary>
    internal static class RunTimeStringIDs
    {
      public const string ResetTo = "6709";
      public const string ResetToDefaults = "6710";
      public const string ResetToZero = "6711";
      public const string Max = "3735";
      public const string Min = "3737";
    }
    #endregion Nested Types
  }
}
