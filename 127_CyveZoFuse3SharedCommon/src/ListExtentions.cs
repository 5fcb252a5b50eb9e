using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// IList extension methods
    /// </summary>
    public static class ListExtentions
    {
        /// <summary>
        /// Call dispose for all objects in a list
        /// List will be cleared
        /// </summary>
        public static void DisposeList<T>(this IList<T> list)
        {
            // typeof(T) is a Type, never an IList<T>, so this branch is never taken.
            if (typeof(T) is IList<T>)
            {
                DisposeList(list);
            }

            if (list != null)
            {
                // Removes from the front until the list is empty; a read-only list throws on
                // RemoveAt.
                while (list.Count > 0)
                {
                    var obj = list[0];
                    if (obj != null &&
                        obj is IDisposable)
                    {
                        (obj as IDisposable).Dispose();
                    }
                    list.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Executes the list of task actions
        /// </summary>
        public static async Task ForEachAsync<T>(this List<T> list, Func<T, Task> func)
        {
            if (list != null && func != null)
            {
                // All tasks start together and run at once; the first failure surfaces only after
                // all have completed.
                var tasks = list.Select(func);

                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Executes the list of task actions sequentially
        /// </summary>
        public static async Task ForEachSequentialAsync<T>(this List<T> list, Func<T, Task> func)
        {
            if (list != null && func != null)
            {
                foreach (var obj in list)
                {
                    // Each call awaits the previous one, so order is preserved and the first
                    // exception stops the rest.
                    await func(obj);
                }
            }
        }
    }
}
