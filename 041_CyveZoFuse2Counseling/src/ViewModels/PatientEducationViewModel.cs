/*
 * View model for the patient education screen. The constructor registers string IDs, using
 * placeholders in design mode and numeric IDs at run time. It picks one of two variants for the
 * signs-of-loss content and one for the types-of-loss content, then wires two commands. ShowMore
 * opens a 1000 by 650 PatientEducationDialog whose title and context come from the chosen
 * education type's description. Close hands control back to the fitting session through the system
 * state service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Counseling.Support;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Counseling.ViewModels
{
  public class PatientEducationViewModel : BaseViewModel
  {
    #region members

    /// <summary>
    /// Sent as the Width and Height dialog parameters in ShowMore.
    /// </summary>
    private const double PATIENTEDUCATION_DIALOG_WIDTH = 1000;
    private const double PATIENTEDUCATION_DIALOG_HEIGHT = 650;
    private readonly ICyveZoLogger _Logger;
    private readonly ISystemStateService _SystemStateService;

    #endregion

    #region properties

    public DelegateCommand CloseCommand
    {
      get;
      set;
    }

    #region Education Types

    /// <summary>
    /// Set once at construction, so a given instance keeps showing the same randomly chosen
    /// variant.
    /// </summary>
    public EducationTypes SignsOfLossEducationTypes { get; }
    public EducationTypes TypesOfLossEducationTypes { get; }

    #endregion

    public ICommand ShowMoreCommand { get; private set; }    
    #endregion

    #region constructor

    public PatientEducationViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger, ISystemStateService systemStateService)
      : base(stringService, cyvezoDialogService)
    {
      // Design mode registers tuples that pair each member name with an ObjectName of -1 and that
      // name; run time registers the numeric string IDs.
      if (IsInDesignMode)
      {
        AddStrings(typeof(DesignTimeStringIDs));
      }
      else
      {
        AddStrings(typeof(RunTimeStringIDs));
      }

      // randomly select one of two variants for each of the education types
      var randomResult = System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 2);
      // GetInt32(0, 2) returns 0 or 1 with equal chance; 0 picks variant 1 and 1 picks variant 2.
      if (randomResult == 0)
      {
        SignsOfLossEducationTypes = EducationTypes.SignsOfLoss1;
      }
      else
      {
        SignsOfLossEducationTypes = EducationTypes.SignsOfLoss2;
      }

      // A second independent draw, so the two education types can show different variant numbers.
      randomResult = System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 2);
      if (randomResult == 0)
      {
        TypesOfLossEducationTypes = EducationTypes.TypesOfLoss1;
      }
      else
      {
        TypesOfLossEducationTypes = EducationTypes.TypesOfLoss2;
      }

      // Prism's generic DelegateCommand does not accept a non-nullable value type, hence
      // EducationTypes?; a command fired without a value does nothing in ShowMore.
      ShowMoreCommand = new DelegateCommand<EducationTypes?>(async (p) => await ShowMore(p).ConfigureAwait(true));
      _Logger = logger;
      _SystemStateService = systemStateService;
      InitializeCommands();

      _Logger.Log("PatientEducationViewModel initialized", Category.Info);
    }

    private async Task ShowMore(EducationTypes? educationType)
    {
      if (educationType.HasValue)
      {
        // The enum's description serves both as the dialog context and as the key that
        // EducationAsset.GetNameID turns into the title's string ID.
        var dialogContext = educationType.Value.GetDescription();

        _Logger.Log("PatientEducationViewModel Show More (" + dialogContext + ") clicked.", Category.Info);
      
        var dialogParameters = new DialogParameters
        {
          { "Title", StringService.GetString(EducationAsset.GetNameID(dialogContext))},
          { "DialogContext", dialogContext},
          { "Width", PATIENTEDUCATION_DIALOG_WIDTH },
          { "Height", PATIENTEDUCATION_DIALOG_HEIGHT }
        };

        // Without a dialog service the awaited task is already complete, so the command ends
        // without showing anything.
        await (CyveZoDialogService?.ShowDialogAsync("PatientEducationDialog", dialogParameters, true) ?? Task.CompletedTask).ConfigureAwait(true);
      }
   }

    private Task ClosePatientEducation() => _SystemStateService.ActivateFittingSession();    

    private void InitializeCommands()
    {
      CloseCommand = new DelegateCommand(async () => await ClosePatientEducation().ConfigureAwait(true));
    }
    #endregion
    
    #region internal

    /// <summary>
    /// Placeholder strings for design mode, each pairing its member name with an ObjectName of -1
    /// and that same name.
    /// </summary>
    internal static class DesignTimeStringIDs
    {
      public static readonly Tuple<string, ObjectName> TakeATourHeader = new Tuple<string, ObjectName>(nameof(TakeATourHeader), new ObjectName(-1, nameof(TakeATourHeader)));
      public static readonly Tuple<string, ObjectName> TakeATourBody = new Tuple<string, ObjectName>(nameof(TakeATourBody), new ObjectName(-1, nameof(TakeATourBody)));
      public static readonly Tuple<string, ObjectName> TypesOf_Header = new Tuple<string, ObjectName>(nameof(TypesOf_Header), new ObjectName(-1, nameof(TypesOf_Header)));
      public static readonly Tuple<string, ObjectName> TypesOf_Body = new Tuple<string, ObjectName>(nameof(TypesOf_Body), new ObjectName(-1, nameof(TypesOf_Body)));
      public static readonly Tuple<string, ObjectName> SignsOf_Header = new Tuple<string, ObjectName>(nameof(SignsOf_Header), new ObjectName(-1, nameof(SignsOf_Header)));
      public static readonly Tuple<string, ObjectName> SignsOf_Body = new Tuple<string, ObjectName>(nameof(SignsOf_Body), new ObjectName(-1, nameof(SignsOf_Body)));
      public static readonly Tuple<string, ObjectName> BinauralAnatomyHeader = new Tuple<string, ObjectName>(nameof(BinauralAnatomyHeader), new ObjectName(-1, nameof(BinauralAnatomyHeader)));
      public static readonly Tuple<string, ObjectName> BinauralAnatomyBody = new Tuple<string, ObjectName>(nameof(BinauralAnatomyBody), new ObjectName(-1, nameof(BinauralAnatomyBody)));
      public static readonly Tuple<string, ObjectName> MonauralAnatomyHeader = new Tuple<string, ObjectName>(nameof(MonauralAnatomyHeader), new ObjectName(-1, nameof(MonauralAnatomyHeader)));
      public static readonly Tuple<string, ObjectName> MonauralAnatomyBody = new Tuple<string, ObjectName>(nameof(MonauralAnatomyBody), new ObjectName(-1, nameof(MonauralAnatomyBody)));
      public static readonly Tuple<string, ObjectName> ShowMore = new Tuple<string, ObjectName>(nameof(ShowMore), new ObjectName(-1, nameof(ShowMore)));
   }

    /// <summary>
    /// String IDs resolved through the string service at run time; PatientEducation has no
    /// design-time counterpart.
    /// </summary>
    internal static class RunTimeStringIDs
    {
      public const string TakeATourHeader = "9051";
      public const string TakeATourBody = "9052";
      public const string TypesOf_Header = "9053";
      public const string TypesOf_Body = "9054";
      public const string SignsOf_Header = "9160";
      public const string SignsOf_Body = "9161";
      public const string BinauralAnatomyHeader = "9055";
      public const string BinauralAnatomyBody = "9056";
      public const string MonauralAnatomyHeader = "9057";
      public const string MonauralAnatomyBody = "9058";
      public const string ShowMore = "9059";
      public const string PatientEducation = "9178";
   }
    #endregion
  }
}
