/*
 * Names three kinds of data held by blackboard controllers.
 */
namespace CyveZo.Ratatosk.Product
{
    public enum BlackboardsControllerDataType
    {
        MostCommonCommands,

        EnvironmentData,

        GlobalData
    }
}
