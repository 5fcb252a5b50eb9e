/*
 * Declares two ways to start ExpressFit: with an insitu flag, or with typed parameters.
 */
namespace CyveZo.Fuse2.ContextClient;

public interface IExpressFitInvoker
{
    Task<dynamic?> BeginExpressFit(bool isRequestedFromInsitu = false);

    Task<dynamic?> BeginExpressFit<TParameters>(TParameters parameters);
}
