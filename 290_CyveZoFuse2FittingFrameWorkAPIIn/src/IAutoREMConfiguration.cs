/*
 * Declares a contract that returns one string representing the module configurations.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
	public interface IAutoREMConfiguration
	{
		string GetUniqueModuleConfigurationsString();
	}
}
