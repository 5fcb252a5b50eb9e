/*
 * A WPF chart control derived from ADLChartBase that shows four E2EImageHolder images, one for
 * each corner. The images are stored in dependency properties. Their setters are private, so the
 * public constructor is the only place the images are supplied. That constructor first chains to
 * the private one, which loads the XAML and makes mainGrid's DataContext the control itself; the
 * grid's bindings then resolve against these properties. CurrentFlowDirection reads the layout
 * direction from an application-wide style on every access. Draw adds no work of its own.
 */
using System.Windows;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.Domain;
using Session = CyveZo.Fuse.Domain.Session;

namespace CyveZo.Fuse.UI.CustomControls
{
    public partial class E2EChart : ADLChartBase
    {
        #region Public Members

        /// <summary>
        /// Registered without metadata, so each image is null until the constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty TopLeftImageProperty =
        DependencyProperty.Register("TopLeftImage", typeof(E2EImageHolder), typeof(E2EChart));

        public static readonly DependencyProperty TopRightImageProperty =
        DependencyProperty.Register("TopRightImage", typeof(E2EImageHolder), typeof(E2EChart));

        public static readonly DependencyProperty BottomRightImageProperty =
        DependencyProperty.Register("BottomRightImage", typeof(E2EImageHolder), typeof(E2EChart));

        public static readonly DependencyProperty BottomLeftImageProperty =
        DependencyProperty.Register("BottomLeftImage", typeof(E2EImageHolder), typeof(E2EChart));

        /// <summary>
        /// Computed on every read and never cached. It starts from LeftToRight and looks up the
        /// application resource "flowDirectionStyle". If that resource is a Style, the Value of the
        /// first setter for a property named FlowDirection becomes the result. For example, a
        /// setter with the value RightToLeft makes this return "RightToLeft".
        /// Application.FindResource throws when the key is not found, so the resource must exist
        /// for this getter to return.
        /// </summary>
        public string CurrentFlowDirection
        {
            get
            {
                _CurrentFlowDirection = FlowDirection.LeftToRight.ToString();

                if (Application.Current.FindResource("flowDirectionStyle") is System.Windows.Style)
                {
                    System.Windows.Style st = Application.Current.FindResource("flowDirectionStyle") as System.Windows.Style;

                    foreach (var item in st.Setters)
                    {
                        Setter setter = item as Setter;

                        // DependencyProperty.ToString returns the property name, so this matches
                        // any setter whose target property is called FlowDirection, whichever
                        // owner type registered it.
                        if (setter != null && setter.Property.ToString() == FlowDirectionProperty.ToString())
                        {
                            _CurrentFlowDirection = setter.Value.ToString();
                            break;
                        }
                    }
                }

                return _CurrentFlowDirection;
            }
            // The empty private setter leaves the property effectively read-only. It raises no
            // change notification, so bindings pick up a new style value only when they re-read
            // the property.
            private set { }
        }
        public E2EImageHolder TopLeftImage
        {
            get
            {
                return (E2EImageHolder)GetValue(TopLeftImageProperty);
            }
            // Only the class can set this; in practice the public constructor supplies the value.
            private set
            {
                SetValue(TopLeftImageProperty, value);
            }
        }
        public E2EImageHolder TopRightImage
        {
            get
            {
                return (E2EImageHolder)GetValue(TopRightImageProperty);
            }
            private set
            {
                SetValue(TopRightImageProperty, value);
            }
        }
        public  E2EImageHolder BottomRightImage
        {
            get
            {
                return (E2EImageHolder)GetValue(BottomRightImageProperty);
            }
            private set
            {
                SetValue(BottomRightImageProperty, value);
            }
        }
        public E2EImageHolder BottomLeftImage
        {
            get
            {
                return (E2EImageHolder)GetValue(BottomLeftImageProperty);
            }
            private set
            {
                SetValue(BottomLeftImageProperty, value);
            }
        }

        #endregion

        #region Private Members

        string _CurrentFlowDirection = FlowDirection.RightToLeft.ToString();

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because it creates mainGrid; setting the DataContext
        /// before that would dereference a field that does not exist yet.
        /// </summary>
        private E2EChart()
        {
            InitializeComponent();
            mainGrid.DataContext = this;
        }
        /// <summary>
        /// Chaining to this() loads the XAML and sets the DataContext before the images are
        /// assigned. Null arguments are accepted and simply leave that corner empty.
        /// </summary>
        public E2EChart(E2EImageHolder topLeftImage, E2EImageHolder topRightImage, E2EImageHolder bottomRightImage, E2EImageHolder bottomLeftImage) : this()
        {
            TopLeftImage = topLeftImage;
            TopRightImage = topRightImage;
            BottomLeftImage = bottomLeftImage;
            BottomRightImage = bottomRightImage;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Overrides the base drawing step without doing anything; the control's content comes from
        /// the image properties and the loaded layout.
        /// </summary>
        public override void Draw()
        {
        }

        #endregion 

    }
}
