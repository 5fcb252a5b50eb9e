/*
 * Builds one wrapped text block describing a receiver as a chain of run inlines. It starts with a
 * header line, then has Type, Size and power-level lines, each made of a localized prefix, a space
 * and a value run, and ends with a footer. Header, prefix and footer texts are looked up by string
 * key at construction. The three value runs are exposed so other code can fill them. Nothing is
 * built unless both factories are supplied.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse3.Component
{
    public class DetectableReceiverInformationViewModel : TextViewModel, IDetectableReceiverInformationViewModel
    {
        /// <summary>
        /// Keys passed to the string service's GetString; the constants are lookup IDs, not display
        /// text.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public const string Header = "10345";
            public const string Type = "10344";
            public const string Size = "10346";
            public const string PowerLevel = "10347";
            public const string Footer = "10350";
            public const string MaRIEName = "10586";
            public const string ReceiverSideMismatchmessage = "10477";
            public const string CalibrationRequiredForMaRIEMessage = "10455";
            public const string RecalibrationRecommendedMessage = "10474";
            public const string ReceiverChanged = "10482";
        }

        public IRunViewModel Header { get; }

        public IRunViewModel TypePrefix { get; }

        public IRunViewModel Type { get; }

        public IRunViewModel SizePrefix { get; }

        public IRunViewModel Size { get; }

        public IRunViewModel PowerLevelPrefix { get; }

        public IRunViewModel PowerLevel { get; }

        public IRunViewModel Footer { get; }

        protected internal DetectableReceiverInformationViewModel(IStringServiceManager stringServiceManager, IPresentationFactory presentationFactory, IBindableFactory bindableFactory)
        {
            TextWrapping = TextWrapping.WrapWithOverflow;
            TextTrimming = TextTrimming.WordEllipsis;

            // If either factory is null, every run property stays null and this constructor
            // creates no InlineCollection. Code that sets the value runs then meets null.
            if (presentationFactory != null && bindableFactory != null)
            {
                // Insertion order is display order. The resulting sequence is Header, newline,
                // TypePrefix, space, Type, newline, SizePrefix, space, Size, newline,
                // PowerLevelPrefix, space, PowerLevel, newline, Footer: fifteen inlines in all.
                InlineCollection = new ObservableCollection<IBindableInlineViewModel>();
                
                Header = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(Header);
                InlineCollection.Add(bindableFactory.CreateBindableNewLineRunViewModel());

                TypePrefix = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(TypePrefix);
                InlineCollection.Add(bindableFactory.CreateBindableSpaceRunViewModel());

                Type = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(Type);
                InlineCollection.Add(bindableFactory.CreateBindableNewLineRunViewModel());

                SizePrefix = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(SizePrefix);
                InlineCollection.Add(bindableFactory.CreateBindableSpaceRunViewModel());

                Size = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(Size);
                InlineCollection.Add(bindableFactory.CreateBindableNewLineRunViewModel());

                PowerLevelPrefix = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(PowerLevelPrefix);
                InlineCollection.Add(bindableFactory.CreateBindableSpaceRunViewModel());

                PowerLevel = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(PowerLevel);
                InlineCollection.Add(bindableFactory.CreateBindableNewLineRunViewModel());

                Footer = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(Footer);

                // Called once all fifteen inlines are added. The texts below are then assigned to
                // the same run objects that are already in the collection.
                RefreshInlines();

                // Without a string service the runs exist but hold no localized text. The Type key
                // fills TypePrefix rather than Type, and the same holds for Size and PowerLevel.
                // The value runs themselves are not set here.
                if (stringServiceManager != null)
                {
                    Header.Text = stringServiceManager.GetString(RunTimeStringIDs.Header);
                    TypePrefix.Text = stringServiceManager.GetString(RunTimeStringIDs.Type);
                    SizePrefix.Text = stringServiceManager.GetString(RunTimeStringIDs.Size);
                    PowerLevelPrefix.Text = stringServiceManager.GetString(RunTimeStringIDs.PowerLevel);
                    Footer.Text = stringServiceManager.GetString(RunTimeStringIDs.Footer);
                }
            }
        }

    }
}
