/*
 * Internal view exposing only whether a connection is currently open.
 */
namespace Nibelung.CPD.Device
{
	internal interface IConnectionStatus
	{
		bool IsConnected { get; }
	}
}
