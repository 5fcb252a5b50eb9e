/*
 * Short-backed battery codes 1 to 8, with BP_NU set to -32767.
 */
namespace CyveZo.Fuse2.Noah4Host;

public enum TBattPill_REM : short
{
    BP_None = 1,
    BP_Bat312 = 2,
    BP_Bat13 = 3,
    BP_Bat230 = 4,
    BP_Bat675 = 5,
    BP_User1 = 6,
    BP_User2 = 7,
    BP_User3 = 8,
    BP_NU = -32767
}
