/*
 * Caches a target method's IMethodReturn in the process-wide MemoryCache.Default, keyed by
 * CacheAttribute.Key or else the method name. Before that, it drops every key listed by an
 * InvalidateCacheAttribute on the same method. A result is stored only when the call threw no
 * exception, or when it returned a task that has not faulted at that moment. Otherwise, and for
 * methods without a cache attribute, the call simply passes down the interception pipeline.
 */
using CyveZo.Fuse3.Shared.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace CyveZo.Fuse2.Prism.PrismExtension.Unity
{
  public class CachingInterceptionBehavior : IInterceptionBehavior
  {
    #region Sync Methods

    /// <summary>
    /// Hands the call to the next behavior in the pipeline, ending at the real target.
    /// </summary>
    IMethodReturn InvokeSource(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
    {
      return getNext()(input, getNext);
    }

    #endregion

    #region IInterceptionBehavior impl
    public bool WillExecute => true;

    /// <summary>
    /// Per-instance lock; MemoryCache.Default is shared process-wide, so this serializes only the
    /// cache calls made through this behavior instance.
    /// </summary>
    object _LockSync = new object();

    public IEnumerable<Type> GetRequiredInterfaces()
    {
      return Type.EmptyTypes;
    }

    public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
    {
      IMethodReturn result = null;

      // Attributes come from the first public method on the runtime type with a matching name, so
      // overloads all use whichever overload GetMethods lists first; inherited attributes are
      // ignored.
      InvalidateCacheAttribute invalidateCacheAttribute = (InvalidateCacheAttribute)input.Target.GetType().GetMethods().FirstOrDefault(m => m.Name == input.MethodBase.Name)?.GetCustomAttributes(typeof(InvalidateCacheAttribute), false).FirstOrDefault();
      CacheAttribute cacheAttribute = (CacheAttribute)input.Target.GetType().GetMethods().FirstOrDefault(m => m.Name == input.MethodBase.Name)?.GetCustomAttributes(typeof(CacheAttribute), false).FirstOrDefault();

      // Invalidation runs before the cache lookup, so a method whose invalidate list includes its
      // own key always re-executes and re-caches.
      invalidateCacheAttribute?.Target?.ToList()?.ForEach(delegate (string target)
      {
        RemoveItem(target);
      });

      if (cacheAttribute != null)
      {
        // Arguments are not part of the key: Get(1) and Get(2) on a method named Get both read the
        // entry "Get" when no Key is set.
        result = GetItem(cacheAttribute.Key ?? input.MethodBase.Name, false) as IMethodReturn;

        if (result == null)
        {
          result = InvokeSource(input, getNext);

          var returnTask = result.ReturnValue as Task;
          // A returned task that is still running passes this check, because its status is read
          // right when the call returns.
          if ((returnTask == null && result.Exception == null) || (returnTask != null && returnTask.Status != TaskStatus.Faulted))
          {
            // The whole IMethodReturn is stored, so later callers receive the same return value or
            // task object; MemoryCache.Add leaves an existing entry in place, and the expiry is
            // absolute, e.g. 30 means now plus 30 seconds.
            AddItem(cacheAttribute.Key ?? input.MethodBase.Name, result, cacheAttribute.AbsoluteExpiration);
          }
        }
      }

      if (result == null)
        result = InvokeSource(input, getNext);

      return result;
    }

    #endregion

    #region Caching
    private void AddItem(string key, object value, double seconds)
    {
      lock (_LockSync)
      {
        System.Runtime.Caching.MemoryCache.Default.Add(key, value, DateTimeOffset.Now.AddSeconds(seconds));
      }
    }

    private void RemoveItem(string key)
    {
      lock (_LockSync)
      {
        System.Runtime.Caching.MemoryCache.Default.Remove(key);
      }
    }

    /// <summary>
    /// Invoke always passes remove as false, so reads leave the entry cached until it expires or is
    /// invalidated.
    /// </summary>
    private object GetItem(string key, bool remove)
    {
      lock (_LockSync)
      {
        var obj = System.Runtime.Caching.MemoryCache.Default[key];
        if (obj != null)
        {
          if (remove)
            System.Runtime.Caching.MemoryCache.Default.Remove(key);
        }
        return obj;
      }
    }
    #endregion
  }
}
