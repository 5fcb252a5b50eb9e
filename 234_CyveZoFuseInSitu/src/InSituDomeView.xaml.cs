/*
 * A user control that serves as its own data context and exposes a header, a set of dome types and
 * a read-only URI for a vent image. Assigning the dome types triggers a change callback that moves
 * the PropertyChanged subscription from the old set to the new one and sets the image from the
 * first value flagged as recommended. After that, each "Value" change on the set recomputes the
 * image from the set's current Value. GetImagePath resolves each image against the "ImagePath"
 * application preference, and Dispose detaches the handler from whatever set is current.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Config;
using System.ComponentModel;

namespace CyveZo.Fuse.InSitu
{
    public partial class InSituDomeView : UserControl, IDisposable
    {
        private const string IMAGE_PATH = "ImagePath";
        /// <summary>
        /// Property name the dome types handler reacts to, so changes to any other property of the
        /// set are ignored.
        /// </summary>
        private const string VALUE_PROPERTY = "Value";

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
                                                                                     typeof(ObjectName),
                                                                                     typeof(InSituDomeView));

        // Using a DependencyProperty as the backing store for RecommendedVentImage.
        public static readonly DependencyProperty RecommendedVentImageProperty = DependencyProperty.Register("RecommendedVentImage",
                                                                                                             typeof(Uri),
                                                                                                             typeof(InSituDomeView));

        /// <summary>
        /// The change callback keeps exactly one subscription alive: it unhooks the previous set
        /// before hooking the new one, so replacing the set does not leave the old one calling this
        /// view.
        /// </summary>
        public static readonly DependencyProperty InSituDomeTypesProperty = DependencyProperty
                                                                                    .Register("InSituDomeTypes",
                                                                                               typeof(InSituDomeTypes),
                                                                                               typeof(InSituDomeView),
                                                                                               new PropertyMetadata(OnInSituDomeTypesChanged));
        public ObjectName Header
        {
            get { return GetValue(HeaderProperty) as ObjectName; }
            set { SetValue(HeaderProperty, value); }
        }

        public Uri RecommendedVentImage
        {
            get { return GetValue(RecommendedVentImageProperty) as Uri; }
            // The private setter means bindings can only read the image, and it changes only
            // through the callback and the property-changed handler.
            private set { SetValue(RecommendedVentImageProperty, value); }
        }

        public InSituDomeTypes InSituDomeTypes
        {
            get { return GetValue(InSituDomeTypesProperty) as InSituDomeTypes; }
            set { SetValue(InSituDomeTypesProperty, value); }
        }

        private static void OnInSituDomeTypesChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InSituDomeView inSituDomeView = sender as InSituDomeView;

            if (inSituDomeView != null)
            {
                InSituDomeTypes oldDomeTypes = e.OldValue as InSituDomeTypes;
                InSituDomeTypes newDomeTypes = e.NewValue as InSituDomeTypes;

                if (oldDomeTypes != null)
                {
                    oldDomeTypes.PropertyChanged -= inSituDomeView.newDomeTypes_PropertyChanged;
                }

                if (newDomeTypes != null)
                {
                    // If no value is flagged as recommended, FirstOrDefault yields null and
                    // GetImagePath then clears the image.
                    InSituDomeTypeValue value = newDomeTypes.Values.FirstOrDefault(dtv => dtv.IsRecommended);
                    Uri recommendedVentImage = inSituDomeView.GetImagePath(value);

                    inSituDomeView.RecommendedVentImage = recommendedVentImage;
                    newDomeTypes.PropertyChanged += inSituDomeView.newDomeTypes_PropertyChanged;
                }
            }
        }

        public InSituDomeView()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Setting DataContext to the control itself lets the XAML bind directly to Header,
            // InSituDomeTypes and RecommendedVentImage, replacing any inherited data context.
            DataContext = this;
        }

        /// <summary>
        /// Returns null at the first missing piece: no value, empty relative path, no preference or
        /// no file on disk. For example, a preference folder of Images and a VentImagePath of
        /// vent.png yield a URI for Images\vent.png only if that file exists; a rooted
        /// VentImagePath is used as is by Path.Combine.
        /// </summary>
        private Uri GetImagePath(InSituDomeTypeValue value)
        {
            if (value == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(value.VentImagePath))
            {
                return null;
            }

            string imagePath = ConfigMan.Instance.GetAppPreference(IMAGE_PATH);
            if (imagePath == null)
            {
                return null;
            }

            string fullPath = Path.Combine(imagePath, value.VentImagePath);

            if (!File.Exists(fullPath))
            {
                return null;
            }

            return new Uri(fullPath);
        }

        private void newDomeTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VALUE_PROPERTY)
            {
                if (InSituDomeTypes != null)
                {
                    // Unlike the initial assignment, this uses the set's current Value rather than
                    // the value flagged as recommended.
                    Uri recommendedVentImage = GetImagePath(InSituDomeTypes.Value);
                    RecommendedVentImage = recommendedVentImage;
                }
            }
        }

        /// <summary>
        /// Only the set assigned at disposal time is unhooked; the property itself is left
        /// unchanged.
        /// </summary>
        public void Dispose()
        {
            if (InSituDomeTypes != null)
            {
                InSituDomeTypes.PropertyChanged -= newDomeTypes_PropertyChanged;
            }
        }

        #region LocalStringIDs
        private static class LocalStringIDs
        {
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
        }
        #endregion
    }
}
