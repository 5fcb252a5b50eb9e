namespace CyveZo.Algorithm.Dooku2
{
  /// <summary>
  /// Contains helpers to enable Dfs from settings.
  /// </summary>
  public static class DfsEnableMode
  {
    private static DfsInputType CheckInputMode(InputModeType mode)
    {
      return InputModeSetups.GetDfsInputType(mode);
    }

    /// <summary>
    /// Maps an input-mode name to its DFS input type in two steps: name to InputModeType, then
    /// through the InputModeSetups table.
    /// </summary>
    public static DfsInputType CheckInputMode(string inputMode)
    {
      return CheckInputMode(InputModeTypeConverter.ConvertToInputMode(inputMode));
    }
  }
}
