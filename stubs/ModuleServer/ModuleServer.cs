// Stand-in for the Noah office system's module server COM library (the ModuleServer type library),
// which only a Noah installation has: the module server a fitting module opens through the Noah
// COM helper (FUSENOAHHOSTLib) and the actions it stores. The code in the build passes them on
// and calls none of their members yet.
namespace ModuleServer
{
    /// <summary>
    /// The Noah module server a module opens.
    /// </summary>
    public interface ModuleServer
    {
    }

    /// <summary>
    /// An action (a stored measurement or fitting) of the open session.
    /// </summary>
    public interface Action
    {
    }
}
