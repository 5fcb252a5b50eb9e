/*
 * Maps each evaluation interface to its concrete class through a caller-supplied registration
 * callback, so a container can resolve the models and the service.
 */
using CyveZo.Fuse3.Evaluation.Interfaces.Models;

namespace CyveZo.Fuse3.Evaluation;

public static class Evaluation
{
    public static void PerformRegistration(Action<Type, Type> registration)
    {
        // The null-conditional invoke turns a null callback into a no-op instead of an exception.
        registration?.Invoke(typeof(IEvaluationItemModel), typeof(Models.EvaluationItemModel));
        registration?.Invoke(typeof(IEvaluationModel), typeof(Models.EvaluationModel));
        registration?.Invoke(typeof(Interfaces.IEvaluationService), typeof(EvaluationService));
    }
}
