/*
 * Defines automation ids for the anonymization flow. These cover exit and continue, sending or
 * taking back a package, and outcome notifications for success, cancellation, and client,
 * certificate, API or unknown failures. Fields take their names through CallerMemberName and are
 * scoped under the class name. Four of the outcome ids also have a helper that builds a child id
 * for a given item, using the outcome's already built id as the base.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Anonymization;

public static class AnonymizationAutomationIds
{
    public static readonly string ExitAction = ConstructAutomationId();
    public static readonly string ContinueAction = ConstructAutomationId();

    public static readonly string SendPackage = ConstructAutomationId();
    public static readonly string TakeBackAction = ConstructAutomationId();

    public static readonly string AnonymizationClientFailureAction = ConstructAutomationId();
    public static readonly string AnonymizationCertificateFailureAction = ConstructAutomationId();

    public static readonly string AnonymizationSuccessAction = ConstructAutomationId();
    public static string GetAnonymizationSuccessActionAutomationIds(string item)
    {
        // The built success id is the first argument and the item the second, so item "x" gives
        // the builder (AnonymizationSuccessAction, "x"). The other three outcome helpers below
        // follow the same pattern.
        return Automation.ConstructAutomationId(AnonymizationSuccessAction, item);
    }

    public static readonly string AnonymizationApiFailureAction = ConstructAutomationId();
    public static string GetAnonymizationApiFailureActionAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(AnonymizationApiFailureAction, item);
    }

    public static readonly string AnonymizationCancelledAction = ConstructAutomationId();
    public static string GetAnonymizationCancelledActionAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(AnonymizationCancelledAction, item);
    }

    public static readonly string AnonymizationUnknownFailureAction = ConstructAutomationId();
    public static string GetAnonymizationUnknownFailureActionAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(AnonymizationUnknownFailureAction, item);
    }

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
#pragma warning restore CS8625
    {
        return Automation.ConstructAutomationId(nameof(AnonymizationAutomationIds), id, parentIds);
    }
}
