/*
 * Wraps an AutoRelateViewModel for full-screen display, forwarding initialization, async
 * initialization and disposal to it while adding its own run-time string table.
 */
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
	public class AutoRelateFullScreenViewModel : BaseViewModel
	{
		public AutoRelateViewModel AutoRelateViewModel { get; }

		public AutoRelateFullScreenViewModel(
			IStringServiceViewModel   stringServiceViewModel, 
			AutoRelateViewModel viewModel) : base(stringServiceViewModel)
		{
			AutoRelateViewModel = viewModel;
		}
		
        public override void Initialize()
        {
            base.Initialize();
            // Passes the RunTimeStringIDs type to AddStrings before the inner model initializes.
            AddStrings(typeof(RunTimeStringIDs));
            AutoRelateViewModel?.Initialize();
        }
        
        public override System.Threading.Tasks.Task InitializeAsync()
        {
            // A null inner view model yields a completed task, so callers can always await the
            // result.
            return AutoRelateViewModel?.InitializeAsync() ?? System.Threading.Tasks.Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            AutoRelateViewModel?.Dispose();
        }

		private static class RunTimeStringIDs
		{
			public const string FullScreenTitle = "9653";
		}
	}
}
