/*
 * Builds the library's view models directly with new. This lets callers outside the assembly get
 * instances whose constructors are protected internal. Its only state is an optional
 * string-service manager, and it hands that manager to every StringServiceViewModel it creates.
 * Space and newline runs are ordinary run view models whose Text is set after creation.
 */
using System;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Analytics.Data;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Ioc;

namespace CyveZo.Fuse3.Presentation
{
    public class PresentationFactory : IPresentationFactory
    {
        /// <summary>
        /// May be null, in which case created StringServiceViewModels use tuple-valued fields, and
        /// their lookups return null or false.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Leaves the manager null.
        /// </summary>
        public PresentationFactory()
            : this(null)
        { }

        public PresentationFactory(IStringServiceManager stringServiceManager)
        {
            _StringServiceManager = stringServiceManager;
        }

        public IStringServiceViewModel CreateStringServiceViewModel()
        {
            // Each call returns a new, separately disposable instance, but every instance shares
            // this factory's manager.
            return new StringServiceViewModel(_StringServiceManager);
        }

        public IFooterButtonViewModel CreateFooterButtonViewModel()
        {
            return new FooterButtonViewModel();
        }

        public IFooterButtonViewModel<T> CreateFooterButtonViewModel<T>()
        {
            return new FooterButtonViewModel<T>();
        }

        public IHyperlinkViewModel CreateHyperlinkViewModel()
        {
            return new HyperlinkViewModel();
        }

        public IRunViewModel CreateRunViewModel() 
        { 
            return new RunViewModel(); 
        }

        public IRunViewModel CreateSpaceBindableRunViewModel()
        {
            var run = CreateRunViewModel();
            // Text is set through the interface after construction, so a run starts with whatever
            // Text the base gives it.
            run.Text = " ";
            return run;
        }

        public IRunViewModel CreateNewLineBindableRunViewModel()
        {
            var run = CreateRunViewModel();
            // Environment.NewLine depends on the platform: "\r\n" on Windows and "\n" elsewhere.
            run.Text = Environment.NewLine;
            return run;
        }

        public ISeparatorViewModel CreateSeparatorViewModel() 
        { 
            return new SeparatorViewModel(); 
        }

        public ISpanViewModel CreateSpanViewModel() 
        { 
            return new SpanViewModel(); 
        }

        public ITextViewModel CreateTextViewModel() 
        { 
            return new TextViewModel(); 
        }
    }
}
