// Stands in for Unity.Interception (the Unity container's interception extension), which NuGet does
// not serve: the behaviour and call-pipeline types that 306's interception behaviours implement and
// call.
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Interception.PolicyInjection.Pipeline;

namespace Unity.Interception.PolicyInjection.Pipeline
{
    /// <summary>The outputs (ref and out arguments) of one intercepted call.</summary>
    public interface IParameterCollection : IEnumerable<object>
    {
        int Count { get; }
        object this[int index] { get; }
    }

    /// <summary>One intercepted call: its target, method and arguments.</summary>
    public interface IMethodInvocation
    {
        object Target { get; }
        MethodBase MethodBase { get; }
        IParameterCollection Arguments { get; }

        IMethodReturn CreateMethodReturn(object returnValue, params object[] outputs);
        IMethodReturn CreateExceptionMethodReturn(Exception ex);
    }

    /// <summary>The result of one intercepted call: its value or its exception.</summary>
    public interface IMethodReturn
    {
        object ReturnValue { get; set; }
        Exception Exception { get; set; }
        IParameterCollection Outputs { get; }
    }
}

namespace Unity.Interception.InterceptionBehaviors
{
    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();

    /// <summary>One step of the pipeline around an intercepted call.</summary>
    public interface IInterceptionBehavior
    {
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

        IEnumerable<Type> GetRequiredInterfaces();

        bool WillExecute { get; }
    }
}

namespace Unity.Interception.Utilities
{
    /// <summary>The sequence helper the ADL report (302) calls.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action on each item of the sequence, in its order.</summary>
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var item in sequence)
            {
                action(item);
            }
        }
    }
}
