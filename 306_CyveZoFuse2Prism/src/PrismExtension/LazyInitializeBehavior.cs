using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;


namespace CyveZo.Fuse2.Prism.PrismExtension
{
	public class LazyInitializeBehavior : RegionBehavior
	{
		ICyveZoLogger _Logger;
		public LazyInitializeBehavior(ICyveZoLogger logger)
		{
			_Logger = logger;
		}

		protected override void OnAttach()
		{
			// To Fix issue with lazy not initializing tabs that are visible as added
			if (Region is AllActiveRegion || Region.Views.Any(x => !(x is Type)))
			{
				HandleLazyInitialization(Region.Views);
			}

			// Listens to ActiveViews, so views that are only added but never activated are not
			// initialized.
			Region.ActiveViews.CollectionChanged += Views_CollectionChanged;
		}

		void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action.Equals(NotifyCollectionChangedAction.Add))
			{
				HandleLazyInitialization(e.NewItems);
			}
		}

		void HandleLazyInitialization(IEnumerable views)
		{
			foreach (var view in views)
			{
				if (view is FrameworkElement frameworkElementView)
				{
					if (frameworkElementView.IsLoaded)
					{
						InitializeViewElement(frameworkElementView);
					}
					else
					{
						// The handler is removed on the first Loaded, so initialization runs once
						// per subscription.
						frameworkElementView.Loaded += OnViewElementLoaded;
					}
				}
			}
		}

		void OnViewElementLoaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement frameworkElement = sender as FrameworkElement;
			// This runs before the null check and throws if the sender is not a FrameworkElement.
			frameworkElement.Loaded -= OnViewElementLoaded;
			if (frameworkElement != null)
			{
				InitializeViewElement(frameworkElement);
			}
		}


		/// <summary>
		/// The intent of this method is to take any initial setup or heavyweight "things" and defer them until absolutely needed.  This method is always called on the UIThread, so removing use of that where possible is usually a great option.
		/// </summary>
		/// <param name="viewElement"></param>
		void InitializeViewElement(FrameworkElement viewElement)
		{
			if (viewElement != null)
			{
				// Runs on the application's dispatcher and blocks until the async part returns
				// through Await.
				Application.Current.Dispatcher.Invoke(() =>
				{
					if (viewElement?.DataContext is ILazyInitializable iLazyInitializable)
					{
						Initialize(iLazyInitializable).Await();
					}
				});
			}
		}

		Task Initialize(ILazyInitializable lazyInitializable)
		{
			Task task = null;
			// Synchronous setup runs once; IsInitialized is set only after Initialize succeeds, so
			// a throwing Initialize is attempted again next time.
			if (!lazyInitializable.IsInitialized)
			{
				Stopwatch watch = new Stopwatch();
				watch.Start();

				// This is an intentional use of the UI thread
				// The initialize method is bad, and should be called on the UI thread
				// And the SA also wants this here.
				var initAction = new Action(() =>
				{
					lazyInitializable.Initialize();
					lazyInitializable.IsInitialized = true;
				});
				Dispatcher.CurrentDispatcher.Invoke(initAction);
				watch.Stop();
				_Logger.Log($"Initializing {lazyInitializable.GetType().Name} took {(watch.ElapsedMilliseconds * 0.001).ToString()} Seconds", Category.Info);
			}

			if (!lazyInitializable.IsInitializedAsync)
			{
				// The flag is set when the task ends whether it fails or not, so a failed
				// InitializeAsync is not repeated.
				task = lazyInitializable.InitializeAsync().ContinueWith(t => lazyInitializable.IsInitializedAsync = true);
			}
			else
			{
				task = Task.FromResult((object)null);
			}

			return task;
		}

		public static void UnhookEvents(IRegion region)
		{
			var behavior = region?.Behaviors?.FirstOrDefault(x => x.Key == "LazyInitializeBehavior").Value;

			if (behavior is LazyInitializeBehavior lazyBehavior)
			{
				region.ActiveViews.CollectionChanged -= lazyBehavior.Views_CollectionChanged;
			}
			
		}
	}


}
