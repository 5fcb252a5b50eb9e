/*
 * Turns an input mode name into a DfsInputType in two steps: converts the string to an
 * InputModeType, then looks that up through InputModeSetups.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public static class  DfsEnableMode
    {
        private static DfsInputType CheckInputMode( InputModeType mode)
        {
            return InputModeSetups.GetDfsInputType(mode);
        }

        public static DfsInputType CheckInputMode(string inputMode)
        {
            return CheckInputMode(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }
    }
}
