/*
 * Context for the HI test state machine: starting the test, watching for connection loss, and
 * going back.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.HITest
{
    public interface IHITestContext : IFuseContext, IDisposable
    {
        Task InitiateHITest();
        void MonitorConnectionLoss();
        void StopMonitoringConnectionLoss();
        Task GoBack();
        void EnablePreviousTransition();
    }
}
