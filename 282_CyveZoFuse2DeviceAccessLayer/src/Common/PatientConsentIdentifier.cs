/*
 * Keys naming the seven patient consent fields, numbered 0 through 6.
 */
namespace CyveZo.Fuse2.DeviceAccessLayer.Common;
public enum PatientConsentIdentifier
{
	HcpIdType = 0,
	HcpId = 1,
	StoreId = 2,
	JALLERIXPatientId = 3,
	PatientGUID = 4,
	CountryCode = 5,
	IsNoahPatient = 6
}
