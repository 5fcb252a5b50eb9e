/*
 * Helpers for Prism dialog parameters and results. SafeTryGetValue is a forgiving typed lookup
 * that falls back to IConvertible conversion. MergeParameters copies keys from one parameter set
 * into another without overwriting any. UpdateDialogResult builds a replacement result when the
 * result or its parameters are null, then hands off to MergeParameters.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using System;

  using Prism.Services.Dialogs;

  public static class DialogExtensions
  {
    public static T SafeTryGetValue<T>(this IDialogParameters parameters, string key)
    {
      // The success flag is discarded, so a missing key and a stored default value both give
      // default(T).
      return SafeTryGetValue<T>(parameters, key, out _);
    }

    public static T SafeTryGetValue<T>(this IDialogParameters parameters, string key, out bool isSuccess)
    {
      isSuccess = false;

      // isSuccess only means the key was found; it stays true even when the value neither matches
      // T nor converts and default is returned.
      if (parameters is not null && parameters.TryGetValue<object>(key, out var v))
      {
        isSuccess = true;

        if (v is T value)
        {
          return value;
        }

        // Example: a stored int 5 read as double goes through Convert.ChangeType and returns 5.0,
        // while a string that does not parse as T makes ChangeType throw.
        if (v is IConvertible)
        {
          return (T)Convert.ChangeType(v, typeof(T));
        }
      }

      return default;
    }

    // ReSharper disable once InconsistentNaming
    public static void UpdateDialogResult(this IDialogResult dialogResult, IDialogParameters dialogParameters)
    {
      if (dialogResult is null)
      {
        dialogResult = new DialogResult(ButtonResult.OK, new DialogParameters());
      }

      if (dialogResult.Parameters is null)
      {
        dialogResult = new DialogResult(dialogResult.Result, new DialogParameters());
      }

      MergeParameters(dialogResult.Parameters, dialogParameters);
    }

    public static void MergeParameters(this IDialogParameters toParameters, IDialogParameters fromParameters)
    {
      if (toParameters is null)
      {
        toParameters = new DialogParameters();
      }

      if (fromParameters is not null)
      {
        foreach (var key in fromParameters.Keys)
        {
          // Keys already in the target win, and blank or whitespace keys are skipped.
          if (string.IsNullOrWhiteSpace(key) == false && toParameters.ContainsKey(key) == false)
          {
            toParameters.Add(key, fromParameters.GetValue<object>(key));
          }
        }
      }
    }
  }
}
