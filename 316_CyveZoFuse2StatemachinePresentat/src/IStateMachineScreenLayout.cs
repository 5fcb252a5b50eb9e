/*
 * Declares a full screen layout split into upper and lower sectioned layouts. The upper part is
 * initialized from a side content provider. User interaction contents per side are added one at a
 * time or as a list. Separate calls prepare the upper side content and the lower content.
 */
using System.Collections.Generic;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Material.WPF;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IStateMachineScreenLayout : IFullScreenLayout
{
   ISectionedLayout UpperContentLayout { get;  }
   ISectionedLayout LowerContentLayout { get; }
   void InitializeUpperContent(ISideContentProvider upperSideContentProvider);
   void AddUserIteractionContents(IInteractionContentPerSide interactionContentsPerSide);
   void AddUserIteractionContentsCollection(IList<IInteractionContentPerSide> userInteractionContentsCollection);
   void PrepareUpperSideContent();
   void PrepareLowerContent();
}
