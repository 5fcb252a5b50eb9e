/*
 * For target methods marked with RequiresInternetAttribute, checks connectivity before the call
 * and returns an internet-connection exception result without calling the target when offline. If
 * the target returns a Task, the task is swapped for a wrapper of the same declared type. When the
 * original task fails, the wrapper checks connectivity again and faults with the
 * internet-connection exception if offline, otherwise rethrows the original error. Synchronous
 * results are checked again after the call. Each offline detection publishes
 * InternetConnectionLostEvent on the UI dispatcher.
 */
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Prism.PrismExtension.Unity
{
  public class InternetInterceptionBehavior : IInterceptionBehavior
  {
    #region Check Internet Methods

    [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]

    private static extern bool InternetGetConnectedState(out int description, int reservedValue);

    #endregion

    /// <summary>
    /// The aggregator is kept only to publish the connection-lost event.
    /// </summary>
    public InternetInterceptionBehavior(IEventAggregator eventAggregator)
    {
      _EventAggregator = eventAggregator;
    }

    #region Internet helper methods

    /// <summary>
    /// Wrapper factories per task type, built once by reflection and then reused; a type without a
    /// factory is cached as null.
    /// </summary>
    private readonly ConcurrentDictionary<Type, Func<Task, IMethodInvocation, Task>> _wrapperCreators = new ConcurrentDictionary<Type, Func<Task, IMethodInvocation, Task>>();

    /// <summary>
    /// Task maps to CreateWrapperTask, and Task&lt;T&gt; maps to CreateGenericWrapperTask&lt;T&gt;
    /// bound to this instance; for example, Task&lt;string&gt; yields
    /// CreateGenericWrapperTask&lt;string&gt;. Any other type yields null.
    /// </summary>
    private Func<Task, IMethodInvocation, Task> GetWrapperCreator(Type taskType)
    {
      return _wrapperCreators.GetOrAdd(taskType, t =>
      {
        if (t == typeof(Task))
        {
          return new Func<Task, IMethodInvocation, Task>(CreateWrapperTask);
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Task<>))
        {
          return (Func<Task, IMethodInvocation, Task>)GetType()
            .GetMethod("CreateGenericWrapperTask", BindingFlags.Instance | BindingFlags.NonPublic)
            .MakeGenericMethod(t.GenericTypeArguments[0])
            .CreateDelegate(typeof(Func<Task, IMethodInvocation, Task>), this);
        }
        return null;
      });
    }

    /// <summary>
    /// Any exception from the task triggers a fresh connectivity check, so failures while online
    /// keep their original exception.
    /// </summary>
    private async Task CreateWrapperTask(Task task, IMethodInvocation input)
    {
      try
      {
        // Wait till the task is finished; then do proper exception handling (if needed)
        await task.ConfigureAwait(false);
      }
      catch
      {
        var hasInternetConnection = await InternetConnectionHelper.HasInternetConnection();
        if (!hasInternetConnection)
        {
          await HandleInternetLostCondition();
        }
        else
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Casting to Task&lt;T&gt; lets the generic wrapper fit the shared non-generic delegate
    /// signature while still returning a Task&lt;T&gt;.
    /// </summary>
    private Task CreateGenericWrapperTask<T>(Task task, IMethodInvocation input)
    {
      return DoCreateGenericWrapperTask((Task<T>)task, input);
    }

    /// <summary>
    /// The catch block always leaves by throwing, so the value returned is the awaited task result
    /// on success.
    /// </summary>
    private async Task<T> DoCreateGenericWrapperTask<T>(Task<T> task, IMethodInvocation input)
    {
      T result = default(T);
      try
      {
        // Wait till the task is finished; then do proper exception handling (if needed)
        result = await task.ConfigureAwait(false);
      }
      catch
      {
        var hasInternetConnection = await InternetConnectionHelper.HasInternetConnection();
        if (!hasInternetConnection)
        {
          await HandleInternetLostCondition();
        }
        else
        {
          throw;
        }
      }
      return result;
    }

    /// <summary>
    /// Publishes the event with a null argument and then throws synchronously, so the returned Task
    /// is never produced and callers see the exception.
    /// </summary>
    private Task HandleInternetLostCondition()
    {
      RaiseInternetConnectionLostEvent();
      // notify presentation code
      // note: cannot wait for result as a task
      throw ExceptionFactory.InternetConnectionException();
    }

    /// <summary>
    /// Returns defaultReturn unchanged when online. Invoke first passes null, so a null outcome
    /// means the call may proceed.
    /// </summary>
    async Task<IMethodReturn> CheckResultCondition(IMethodInvocation input, IMethodReturn defaultReturn)
    {
      var hasInternetConnection = await InternetConnectionHelper.HasInternetConnection();
      if (!hasInternetConnection)
      {
        RaiseInternetConnectionLostEvent(true);
        // notify presentation code
        // note: cannot wait for result as a task
        return input.CreateExceptionMethodReturn(ExceptionFactory.InternetConnectionException());
      }
      return defaultReturn;
    }

    #endregion

    private IEventAggregator _EventAggregator;

    #region Pub events methods

    /// <summary>
    /// The argument is true from CheckResultCondition and null from the task wrappers. Publishing
    /// happens directly when the current thread owns the dispatcher, otherwise it is queued with
    /// BeginInvoke without waiting. The debug log line is written in both cases.
    /// </summary>
    private void RaiseInternetConnectionLostEvent(bool? arg = null)
    {
      Dispatcher dispatcher = Application.Current.Dispatcher;
      var internetLostEvent = _EventAggregator?.GetEvent<InternetConnectionLostEvent>();
      if (dispatcher?.CheckAccess() == true)
      {
        internetLostEvent.Publish(arg);
      }
      else
      {
        dispatcher?.BeginInvoke(new Action(() => internetLostEvent.Publish(arg)));
      }

      CyveZoLogger.Instance.Log("InternetConnectionLostEvent raised", Category.Debug);
    }


    #endregion

    #region Sync Methods

    private IMethodReturn InvokeSource(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
    {
      return getNext()(input, getNext);
    }

    #endregion

    #region IInterceptionBehavior impl
    public bool WillExecute => true;

    object _LockSync = new object();

    public IEnumerable<Type> GetRequiredInterfaces()
    {
      return Type.EmptyTypes;
    }

    public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
    {
      IMethodReturn result = null;

      // Same lookup as in the caching behavior: the first public method with that name on the
      // runtime type decides.
      RequiresInternetAttribute attribute = (RequiresInternetAttribute)(input.Target.GetType().GetMethods().FirstOrDefault(m => m.Name == input.MethodBase.Name)
        ?.GetCustomAttributes(typeof(RequiresInternetAttribute), false).FirstOrDefault());

      if (attribute != null)
      {
        // The pre-call check receives a null result; a non-null reply is the offline exception
        // return, and the target is then skipped.
        CheckResultCondition(input, result).Await(c =>
        {
          result = c;
          if (result == null)
          {
            result = InvokeSource(input, getNext);

            var returnTask = result.ReturnValue as Task;
            if (returnTask != null)
            {
              // The wrapper type follows the declared return type, so Task<T> methods still hand
              // back a Task<T>; output parameters are carried over from the real call.
              result = input.CreateMethodReturn(GetWrapperCreator(((MethodInfo)input.MethodBase).ReturnType)(returnTask, input), result.Outputs);
            }
            else
            {
              // A synchronous call is checked again afterwards, so a successful result is still
              // replaced by the exception return if connectivity is gone.
              CheckResultCondition(input, result).Await(e =>
              {
                result = e;
              });
            }
          }
        });
      }
      else
      {
        result = InvokeSource(input, getNext);
      }

      return result;
    }
    #endregion
  }
}
