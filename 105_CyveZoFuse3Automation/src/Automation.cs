/*
 * Joins an automation id from its parts in a fixed order: prefix first, then the given ids, then
 * the suffix. Null or blank parts are dropped, and the rest are joined with "." in a new list, so
 * the caller's array is left unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse3.Automation;

internal static class Automation
{
    internal static string ConstructAutomationId(string prefixId = null, string suffixId = null, params string[] ids)
    {
        var list = ids?.ToList() ?? new List<string>();
        if (!string.IsNullOrWhiteSpace(prefixId))
        {
            if (list.Count == 0)
            {
                list.Add(prefixId);
            }
            else
            {
                list.Insert(0, prefixId);
            }
        }

        if (!string.IsNullOrWhiteSpace(suffixId))
        {
            list.Add(suffixId);
        }

        ids = list.Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();

        // For example ("P", "S", "a", " ") gives "P.a.S". If every part is blank the result is
        // string.Empty.
        return ids is null || ids.Length == 0 ? string.Empty : string.Join(".", ids);
    }
}
