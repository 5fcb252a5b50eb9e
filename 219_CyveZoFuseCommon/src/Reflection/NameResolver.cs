/*
 * Turns a lambda such as () => item.Count into the member name "Count". It returns an empty string
 * for a null expression or for a body that is not a member access.
 */
using System;
using System.Linq.Expressions;

namespace CyveZo.Fuse.Common.Reflection
{
    public class NameResolver
    {
        public virtual string GetName<T>(Expression<Func<T>> expression)
        {
            return GetMemberName(expression);
        }

        private static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            if (expression != null)
            {
                MemberExpression memberExpression = expression.Body as MemberExpression;
                if (memberExpression != null && memberExpression.Member != null)
                {
                    return memberExpression.Member.Name;
                }
            }
            return string.Empty;
        }
    }
}
