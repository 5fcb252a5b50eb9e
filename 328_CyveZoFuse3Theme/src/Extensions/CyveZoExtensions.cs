/*
 * Reflection helpers that overwrite static auto-properties by writing their backing fields
 * directly, either one property by name or every matching property copied from another type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveZo.Fuse3.Theme.Extensions
{
    public static class CyveZoExtensions
    {
        #region Methods

        public static void UpdatePublicOrStaticFieldByName(this object @field, System.Type type, string name)
        {
            // Fields of any visibility are listed, then kept if public or static; a null type
            // leaves nothing to update.
            List<FieldInfo> fieldInfoList = type?.GetRuntimeFields().Where(x => x.IsPublic || x.IsStatic)?.ToList();
            if (fieldInfoList != null)
            {
                for (int i = 0; i < fieldInfoList.Count; i++)
                {
                    FieldInfo FieldInfo = fieldInfoList[i];
                    if (FieldInfo != null && FieldInfo.Name == $"<{name}>k__BackingField")
                    {
                        // Writes with a null target, so only static fields take the value; the
                        // property setter is bypassed, and an unmatched name changes nothing.
                        FieldInfo.SetValue(null, @field);
                        break;
                    }
                }
            }
        }

        public static void UpdatePublicOrStaticFieldsFromOneTypeToAnother(this System.Type originalType, System.Type overrideType)
        {
            List<FieldInfo> fieldInfoList = overrideType?.GetRuntimeFields().Where(x => x.IsPublic || x.IsStatic)?.ToList();
            if (fieldInfoList != null)
            {
                for (int i = 0; i < fieldInfoList.Count; i++)
                {
                    FieldInfo fieldInfo = fieldInfoList[i];
                    if (fieldInfo != null)
                    {
                        object overrideValue = fieldInfo.GetValue(null);

                        // A backing field name reduces to its property name, while a plain static
                        // field keeps its own, so either can override a same-named auto-property
                        // on originalType.
                        string name = fieldInfo.Name.Replace("<", string.Empty).Replace(">k__BackingField", string.Empty);

                        overrideValue.UpdatePublicOrStaticFieldByName(originalType, name);
                    }
                }
            }
        }

        #endregion
    }
}
