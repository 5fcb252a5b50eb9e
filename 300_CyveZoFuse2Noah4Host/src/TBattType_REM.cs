/*
 * Short-backed battery type codes 1 to 7, where BT_NU uses -32767, matching UndefInt.
 */
namespace CyveZo.Fuse2.Noah4Host;


   public enum TBattType_REM : short 
   {     BT_None  =   1,
         BT_Mercury   = 2,
         BT_ZincAir   = 3,
         BT_OtherType = 4,
         BT_User1     = 5,
         BT_User2     = 6,
         BT_User3     = 7,
         BT_NU        =  -32767
   }
