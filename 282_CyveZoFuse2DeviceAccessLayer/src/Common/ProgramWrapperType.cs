/*
 * Three program wrapper kinds numbered 1 to 3; 0 is no named member.
 */
namespace CyveZo.Fuse2.DeviceAccessLayer.Common;

public enum ProgramWrapperType
{
	SoundProcessing = 1,
	DfsInitialization,
	InSituAudiometry,
}
