/*
 * A chart control that shows only a text message: its grid reads the Message dependency property
 * from the control itself, and Draw does nothing.
 */
using System.Windows;
using System.Windows.Controls;

#pragma warning disable 1591

namespace CyveZo.Fuse.UI.CustomControls
{
    public partial class InvalidDataChart : ADLChartBase
    {
        public InvalidDataChart()
        {
            InitializeComponent();
            // Using the control as the grid's data context lets the XAML bindings find Message.
            mainGrid.DataContext = this;
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(InvalidDataChart));

        public string Message
        {
            get { return (string) GetValue(MessageProperty);}
            set{ SetValue(MessageProperty, value);}
        }


        public override void Draw()
        {
        }
    }
}
#pragma warning restore 1591
