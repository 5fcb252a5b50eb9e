/*
 * Short-backed coupler codes 1 to 9, where CT_NU is -32767, the value of UndefInt.
 */
namespace CyveZo.Fuse2.Noah4Host;

public enum TCouplerType_REM : short 
{
        CT_None = 1,
        CT_RealEar = 2,
        CT_711 = 3,
        CT_2cc = 4,
        CT_FreibKK = 5,
        CT_FreibKKK = 6,
        CT_User1 = 7,
        CT_User2 = 8,
        CT_User3 = 9,
        CT_NU = -32767
}
