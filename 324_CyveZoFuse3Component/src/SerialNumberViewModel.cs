/*
 * Shows a label run and a serial-number run as one text block trimmed by character. ToString
 * returns the same two texts as a single string.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse3.Component
{
    public class SerialNumberViewModel : TextViewModel, ISerialNumberViewModel
    {
        public IRunViewModel SerialNumberLabel { get; }
        public IRunViewModel SerialNumber { get; }

        public SerialNumberViewModel(IPresentationFactory presentationFactory)
        {
            TextWrapping = TextWrapping.WrapWithOverflow;
            TextTrimming = TextTrimming.CharacterEllipsis;

            // Without a factory, this constructor creates no runs and no inline collection.
            if (presentationFactory != null)
            {
                InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

                SerialNumberLabel = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(SerialNumberLabel);

                SerialNumber = presentationFactory.CreateRunViewModel();
                InlineCollection.Add(SerialNumber);

                // Spacing is inserted only after both runs are in the collection; the inlines are
                // refreshed after that.
                InsertSpacesBetweenInlines();
                RefreshInlines();
            }
        }

        /// <summary>
        /// Joins the two run texts with no separator added here. For example, a label of "SN:" and
        /// a number of "42" give "SN:42".
        /// </summary>
        public override string ToString()
        {
            return $"{SerialNumberLabel.Text}{SerialNumber.Text}";
        }
    }
}
