/*
 * Shows a firmware version as one non-wrapping text line that is trimmed with an ellipsis, made of
 * two runs, a label followed by the value, held in the inherited inline collection. The text
 * layout is set before the null check, so it applies even without a presentation factory. In that
 * case both runs stay null and ToString returns an empty string.
 */
using System.Collections.ObjectModel;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
namespace CyveZo.Fuse3.Component
{
    /// <inheritdoc cref="IFirmwareVersionViewModel"/>
    public class FirmwareVersionViewModel : TextViewModel, IFirmwareVersionViewModel
    {
        #region Properties

        #region Public

        public IRunViewModel FirmwareVersionLabel { get; }

        public IRunViewModel FirmwareVersion { get; }

        #endregion Public

        #endregion Properties

        #region Constructors

        public FirmwareVersionViewModel(IPresentationFactory presentationFactory)
        {
            TextWrapping = TextWrapping.NoWrap;
            TextTrimming = TextTrimming.CharacterEllipsis;

            // Without a factory, no inline collection or runs are created, so both run properties
            // remain null.
            if (presentationFactory == null)
                return;

            InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

            FirmwareVersionLabel = presentationFactory.CreateRunViewModel();
            InlineCollection.Add(FirmwareVersionLabel);

            FirmwareVersion = presentationFactory.CreateRunViewModel();
            InlineCollection.Add(FirmwareVersion);

            // Both runs must already be in the collection when spacing is inserted, so that the
            // spaces go between label and value before the inlines are refreshed.
            InsertSpacesBetweenInlines();
            RefreshInlines();
        }

        #endregion Constructors

        #region Methods

        #region Public

        public override string ToString()
        {
            // Joins the texts with no separator. A label "FW:" and a value "2.1" give "FW:2.1",
            // and a null run contributes nothing.
            return $"{FirmwareVersionLabel?.Text}{FirmwareVersion?.Text}";
        }

        #endregion Public

        #endregion Methods
    }
}
