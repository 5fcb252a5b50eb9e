/*
 * Holds a settable async exit action and a settable function that returns a bool about exiting.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public interface IExpressFitRegionContext
    {
       Func<Task> ExitExpressFitAction { get; set; }
       Func<bool> CanExitExpressFitFunction { get; set; }
    }
}
