
/*
 * Names the classifier handle kinds; Undefined is 0 and so is the default.
 */
namespace CyveZo.Fuse.Common
{
    public enum ClassifierHandleTypes
    {
        Undefined = 0,
        ClassifierHandle77 = 1,
        ClassifierHandle75 = 2
    }
}
