/*
 * Declares a disposable per-side mute view model. Initialize sets its side and mute permission,
 * and CanMute can still change later.
 */
using System;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
   public interface IDFSSideMuteViewModel : IDisposable
   {
      string AutomationId { get; }
      EarSide Side { get; }
      bool CanMute { get; set; }
      void Initialize(EarSide side, bool canMute);
   }
}
