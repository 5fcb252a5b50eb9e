/*
 * Creates a state instance by reflection, filling each constructor argument from the service
 * provider or from the given context.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DRANOZA.Web.Machine;

public static class StateResolver
{
    public static IMachineState<BaseContext> ResolveState(
        this IServiceProvider serviceProvider,
        Type stateType,
        BaseContext context
    )
    {
        var constructors = stateType.GetConstructors();

        // The public constructor with the most parameters wins; on a tie, the stable sort keeps
        // the order GetConstructors returned.
        var firstConstructor = constructors
            .OrderByDescending(c => c.GetParameters().Length)
            .FirstOrDefault();

        if (firstConstructor == null)
            throw new InvalidOperationException($"No public constructors found for type {stateType.FullName}");

        var constructorParameters = firstConstructor.GetParameters();
        var parameters = new object[constructorParameters.Length];

        for (var i = 0; i < constructorParameters.Length; i++)
        {
            var paramType = constructorParameters[i].ParameterType;
            var service = serviceProvider.GetService(paramType);

            // The provider is asked first, so a context type it can supply takes precedence over
            // the passed context.
            if (service != null)
                parameters[i] = service;
            else if (paramType.IsAssignableTo(typeof(BaseContext)))
            {
                parameters[i] = context;
            }
            else
                throw new InvalidOperationException($"Unable to resolve parameter '{constructorParameters[i].Name}' of type '{paramType.FullName}' for constructor of type '{stateType.FullName}'");
        }

        var instance = Activator.CreateInstance(stateType, parameters);

        // IMachineState's type parameter is covariant, so a MachineState of any derived context
        // passes this cast.
        return instance as IMachineState<BaseContext> ?? throw new InvalidOperationException("The created instance is not of type IMachineState<BaseContext>");
    }
}
