/*
 * Declares the context shared by the save states, which starts a save from options and an optional
 * exit callback.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Save.SaveStateMachine
{
  public interface ISaveContext : IFuseContext, IDisposable
  {
    Task BeginSave(SaveOptions saveOption, Func<Task>? exitAction = null);
  }
}
