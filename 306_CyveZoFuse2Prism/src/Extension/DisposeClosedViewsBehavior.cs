/*
 * Disposes views removed from a Prism region together with their data contexts. OnAttach
 * subscribes to the region's Views collection, and each Remove notification hands its old items to
 * DisposeRemovedViews. That method disposes the view and its DataContext through Dispose, which
 * logs and swallows exceptions, and clears the lazy-initialization flags on the view model.
 * UnhookEvents lets region cleanup code detach the handler from outside.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Prism.Extension
{
	public class DisposeClosedViewsBehavior : RegionBehavior
	{
		ICyveZoLogger _Logger;
		public DisposeClosedViewsBehavior(ICyveZoLogger logger)
		{
			_Logger = logger;
		}

		protected override void OnAttach()
		{
			Region.Views.CollectionChanged += Views_CollectionChanged;
		}

		void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				DisposeRemovedViews(e.OldItems);
			}
		}

		void DisposeRemovedViews(IList oldItems)
		{
			foreach (var item in oldItems)
			{
				IDisposable asDisposable = item as IDisposable;
				if (asDisposable != null)
				{
					_Logger.Log($"Attempting to Dispose {item.GetType().Name} and its viewmodel", Category.Info);
				}

				// Dispose accepts null, so a view that is not disposable passes through harmlessly
				// and still has its finalizer suppressed.
				if (item != null)
				{
					Dispose(asDisposable);
					GC.SuppressFinalize(item);
				}

				var viewModel = (item as FrameworkElement)?.DataContext;
				if (viewModel != null)
				{
					Dispose(viewModel as IDisposable);

					// Clearing both flags lets LazyInitializeBehavior run Initialize and
					// InitializeAsync again if this view model is shown once more.
					ILazyInitializable lazyViewModel = viewModel as ILazyInitializable;
					if (lazyViewModel != null)
					{
						lazyViewModel.IsInitialized = false;
						lazyViewModel.IsInitializedAsync = false;
					}

					GC.SuppressFinalize(viewModel);
				}
			}
		}

		void Dispose(IDisposable disposable)
		{
			if (disposable != null)
			{
				_Logger.Log($"Disposing {disposable.GetType().Name}", Category.Info);
				// A failing Dispose is logged and not rethrown, so the remaining removed items are
				// still processed.
				try
				{
					disposable.Dispose();
				}
				catch (Exception ex)
				{
					_Logger.LogException(ex);
				}
			}
		}

		public static void UnhookEvents(IRegion region)
		{
			// The behavior is found by its registration key; if it was registered under another
			// key or is absent, nothing is detached.
			var behavior = region?.Behaviors?.FirstOrDefault(x => x.Key == "DisposeClosedViewsBehavior").Value;

			if (behavior is DisposeClosedViewsBehavior disposeBehavior)
			{
				region.Views.CollectionChanged -= disposeBehavior.Views_CollectionChanged;
			}

		}
	}
}
