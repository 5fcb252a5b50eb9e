/*
 * Builds the ids for data migration result controls directly through
 * Automation.ConstructAutomationId, using the class name from nameof as root. The two Get methods
 * take the success or failure action id as the base and add one item, so a single element inside
 * either result can be addressed.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.DataMigration;

public static class DataMigrationAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId(nameof(DataMigrationAutomationIds), id, parentIds);
    }

    public static string GetDataMigrationSuccessActionAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(DataMigrationSuccessAction, item);
    }

    public static string GetDataMigrationFailureActionAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(DataMigrationFailureAction, item);
    }

    public static readonly string DataMigrationSuccessAction = ConstructAutomationId();
    public static readonly string DataMigrationFailureAction = ConstructAutomationId();
}
