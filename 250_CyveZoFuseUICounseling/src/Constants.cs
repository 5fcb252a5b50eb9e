/*
 * Base for classes that group names as string constants; GetConstants lists a given type's string
 * constant values through reflection.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace CyveZo.Fuse.UI.Counseling
{
    public class Constants
    {
        // get the fields in a class that are marked as const.

        public static ObservableCollection<string> GetConstants(Type constantClass)
        {
            ObservableCollection<string> names = new ObservableCollection<string>();

            // The default GetMembers omits static fields inherited from base classes, so only
            // constants declared on the given type itself are listed.
            foreach (MemberInfo member in constantClass.GetMembers())
            {
                if (MemberTypes.Field == member.MemberType)
                {
                    try
                    {
                        FieldInfo info = constantClass.GetField(member.Name);
                        if (info != null)
                        {
                            // GetRawConstantValue throws for a field that is not a constant; such
                            // fields are reported and skipped, and non-string constants are
                            // dropped.
                            object o = info.GetRawConstantValue();
                            string s = o as string;
                            if (s != null)
                                names.Add(s);
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                    }
                }
            }

            return names;
        }
    }
}
