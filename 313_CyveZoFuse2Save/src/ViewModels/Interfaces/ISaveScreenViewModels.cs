namespace CyveZo.Fuse2.Save.ViewModels.Interfaces
{
  // The save flow's screens as SaveModule registers them and their views take them.

  /// <summary>The save page (MainSaveView).</summary>
  public interface IMainSaveViewModel
  {
  }

  /// <summary>The screen shown when the cloud's data and the session's differ.</summary>
  public interface ICloudDataMismatchedViewModel
  {
  }

  /// <summary>The package warning screen.</summary>
  public interface IPackageWarningViewModel
  {
  }

  /// <summary>The screen of the save in progress.</summary>
  public interface IPerformSaveViewModel
  {
  }

  /// <summary>The consent asked before the save.</summary>
  public interface IPreConsentSaveViewModel
  {
  }

  /// <summary>The consent submitted with the save.</summary>
  public interface ISubmitConsentViewModel
  {
  }

  /// <summary>The cloud status check screen.</summary>
  public interface ICloudStatusCheckViewModel
  {
  }
}
