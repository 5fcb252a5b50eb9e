/*
 * Copies public property and field values by name from one object to another through reflection on
 * the static types T and T1. Members that exist only on the runtime subclass are therefore
 * ignored.
 */
using System;
using System.Linq;
using System.Reflection;

namespace CyveZo.Algorithm.Dooku2
{
  public static class PropertyCopy
  {
    public static void CopyAllTo<T, T1>(this T source, T1 target)
    {
      Type sourceType = typeof (T);
      Type targetType = typeof (T1);

      // Copy properties 
      PropertyInfo[] sourceProperties = sourceType.GetProperties();

      foreach (PropertyInfo sourceProperty in sourceProperties)
      {
        // A target property is written only when it has a setter, and its type must accept the
        // source value or SetValue throws.
        foreach (
          PropertyInfo targetSetable in
            targetType.GetProperties().Where(targetProperty => sourceProperty.Name == targetProperty.Name).Where(
              targetProperty => targetProperty.SetMethod != null))
        {
          targetSetable.SetValue(target, sourceProperty.GetValue(source, null), null);
        }
      }
      

      // Copy fields
      FieldInfo[] sourceFields = sourceType.GetFields();

      foreach (FieldInfo sourceField in sourceFields)
      {
        // Fields are paired by name alone, and a property is never paired with a field of the same
        // name.
        foreach (
          FieldInfo targetSetable in targetType.GetFields().Where(targetField => sourceField.Name == targetField.Name))
        {
          targetSetable.SetValue(target, sourceField.GetValue(source));
        }
      }
    }
  }
}
