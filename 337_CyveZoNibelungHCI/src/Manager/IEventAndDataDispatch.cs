/*
 * Internal contract with a single parameterless step that dispatches events and data.
 */
namespace CyveZo.Nibelung.HCI.Manager
{
    internal interface IEventAndDataDispatch
    {
        void Dispatch();
    }
}
