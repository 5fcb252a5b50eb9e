/*
 * Declares a start call and a stop call for watching connection loss.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.Interfaces
{
   public interface IConnectionLossMonitor
   {
      void StartMonitorConnectionLoss();
      void StopMonitorConnectionLoss();
   }
}
