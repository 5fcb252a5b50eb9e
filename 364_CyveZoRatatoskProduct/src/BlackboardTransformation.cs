using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using NLog;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
  /// <summary>
  /// Contains information about a transformation that can be applied during read or write synchronization.
  /// </summary>
  public abstract class BlackboardTransformation
  {
    /// <summary>
    /// Property names this transformation depends on (predecessors) and produces (successors). A
    /// name in both lists is a cycle.
    /// </summary>
    private readonly List<string> predecessors = new List<string>();
    private readonly List<string> successors = new List<string>();
    private readonly List<string> inputs = new List<string>();
    private readonly List<string> outputs = new List<string>();

    protected BlackboardTransformation(string name)
    {
      Name = name;
      // The read-only wrappers are views over the private lists, so later AddInput/AddOutput calls
      // show through them.
      Inputs = new ReadOnlyCollection<string>(inputs);
      Outputs = new ReadOnlyCollection<string>(outputs);
    }

    /// <summary>
    /// Gets the name of the transformation method.
    /// </summary>
    public string Name { get; private set; }

    internal IEnumerable<string> Predecessors { get { return predecessors; } }
    internal IEnumerable<string> Successors { get { return successors; } }
    public ReadOnlyCollection<string> Inputs { get; }
    public ReadOnlyCollection<string> Outputs { get; }

    /// <summary>
    /// Serves as a hash function for the <see cref="BlackboardTransformation"/> class.
    /// </summary>
    /// <returns>A hash value.</returns>
    public override int GetHashCode()
    {
      // Hashing by Name alone means two transformations with the same name hash alike; Equals is
      // not overridden.
      return Name.GetHashCode();
    }

    /// <summary>
    /// Returns a string that represents the current object. Contains the name of the transformation.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Names are converted to Pascal casing so they match blackboard property names however the
    /// caller spelled them.
    /// </summary>
    protected void AddInput(string propertyName)
    {
      var name = BlackboardProperty.ToPascalCasing(propertyName);
      inputs.Add(name);
      AddPredecessor(name);
    }

    protected void AddOutput(string propertyName)
    {
      var name = BlackboardProperty.ToPascalCasing(propertyName);
      outputs.Add(name);
      AddSuccessor(name);
    }

    /// <summary>
    /// Adding is idempotent, but the cycle check runs after the add. A throw leaves the name
    /// recorded in predecessors.
    /// </summary>
    internal void AddPredecessor(string propertyName)
    {
      if (!predecessors.Contains(propertyName))
        predecessors.Add(propertyName);

      if (successors.Contains(propertyName))
        throw new GraphCycleException("The property '{0}' has a cyclic dependency through the transformation '{1}'.",
          propertyName, Name);
    }

    /// <summary>
    /// Mirror of AddPredecessor: a property that is both read and written by one transformation is
    /// rejected.
    /// </summary>
    internal void AddSuccessor(string propertyName)
    {
      if (!successors.Contains(propertyName))
        successors.Add(propertyName);

      if (predecessors.Contains(propertyName))
        throw new GraphCycleException("The property '{0}' has a cyclic dependency through the transformation '{1}'.",
          propertyName, Name);
    }

    internal void AddPredecessors(IEnumerable<string> properties)
    {
      foreach (var propertyName in properties)
        AddPredecessor(propertyName);
    }

    internal void AddSuccessors(IEnumerable<string> properties)
    {
      foreach (var propertyName in properties)
        AddSuccessor(propertyName);
    }

    internal Dictionary<string, object> Invoke(Blackboard blackboard)
    {
      return DoInvoke(blackboard);
    }

    protected abstract Dictionary<string, object> DoInvoke(Blackboard blackboard);

    /// <summary>
    /// Nonzero only when the two share a property one produces and the other consumes; the sign
    /// carries no direction. Unrelated pairs compare equal, so this is not a total order.
    /// </summary>
    internal static int TopologicalComparer(BlackboardTransformation t1, BlackboardTransformation t2)
    {
      if (t1.Name == t2.Name)
        return 0; // Special case: Invoking a transformation shouldn't remove itself as an out-link.
      if (t1.predecessors.Any(p => t2.successors.Contains(p)))
        return 11;
      if (t2.predecessors.Any(p => t1.successors.Contains(p)))
        return 11;

      return 0;
    }

    internal static bool IsTransformation(MethodInfo methodInfo, bool hasManualStateMaintenance)
    {
      // Check same requirements as for commands.
      if (methodInfo.ReturnType != typeof(void) || !methodInfo.IsPublic)
        return false;
      // Instance methods count only when the component maintains its own state; otherwise only
      // static methods qualify.
      if (!hasManualStateMaintenance && !methodInfo.IsStatic)
        return false;
      // Normal input may not be byref, whereas output must be.
      var parameters = methodInfo.GetParameters(); // Isn't cached, so collecting it once is important.
      // Needs at least one plain input (by value or 'in') and at least one by-ref or out parameter
      // for output. An 'in' parameter is by-ref, so it satisfies both tests.
      return parameters.Any(pi => pi.IsIn || !pi.ParameterType.IsByRef)
             && parameters.Any(pi => pi.IsOut || pi.ParameterType.IsByRef);
    }

    internal static BlackboardTransformation CreateTransformation(BlackboardComponent component, MethodInfo methodInfo)
    {
      // Ordering attributes are not accepted on these methods, and neither is a Channel parameter;
      // each case throws instead of being ignored.
      if (methodInfo.IsDefined(typeof(RunAfterAttribute)))
        throw new BlackboardException(Resources.IllegalAttributeTarget, "Commands", "RunAfterAttribute");
      if (methodInfo.IsDefined(typeof(RunBeforeAttribute)))
        throw new BlackboardException(Resources.IllegalAttributeTarget, "Commands", "RunBeforeAttribute");
      if(methodInfo.GetParameters().Any(pi => pi.ParameterType == typeof(Channel)))
        throw new BlackboardException(Resources.MustNotHaveChannel, methodInfo.Name);

      return new MethodTransformation(component, methodInfo);
    }

  }
}
