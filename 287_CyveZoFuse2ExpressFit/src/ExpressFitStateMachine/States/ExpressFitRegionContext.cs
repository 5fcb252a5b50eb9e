using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.ExpressFit.ViewModels;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    /// <summary>
    /// The additional configuration context for creating the View/ViewModel for a specific state.
    /// This class provides the ability to affect the exit of the ExpressFit session.
    /// </summary>
    public class ExpressFitRegionContext : IExpressFitRegionContext
    {
        /// <summary>
        /// Method invoked when exiting the ExpressFit flow.
        /// </summary>
        public Func<Task> ExitExpressFitAction { get; set; } = null;

        /// <summary>
        /// Method invoked to determine if we can exit the ExpressFit flow.
        /// </summary>
        public Func<bool> CanExitExpressFitFunction { get; set; } = () => true;
    }
}
