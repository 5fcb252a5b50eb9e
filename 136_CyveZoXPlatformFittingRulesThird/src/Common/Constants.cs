/*
 * Library file names that each DllImport attribute references, so the runtime can locate the
 * native code.
 */
namespace CyveZo.XPlatform.FittingRules.ThirdParty.Native.Common;

public class Constants
{
    public const string DslDllFile = "DSL32v42.dll";
    public const string FuseDsl5WrapperDllFile = "FuseDSL5Wrapper.dll";
    public const string NalNlDllFile = "Nalnl1.dll";
    public const string NalNl2DllFile = "NAL-NL2.dll";
}
