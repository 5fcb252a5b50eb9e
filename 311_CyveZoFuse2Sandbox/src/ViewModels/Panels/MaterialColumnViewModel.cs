/*
 * Bindable settings for one grid column: a size, a span clamped to 0..12, and left and right
 * offsets clamped to 0..11. An out-of-range value is pulled to the nearest bound before
 * SetProperty, so bound controls receive the corrected value. A new instance starts with a span of
 * 1.
 */
using CyveZo.Fuse3.Material;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Panels
{
    public class MaterialColumnViewModel : MaterialBindableBaseViewModel
    {
        private MaterialSizes _MaterialSize;
        public MaterialSizes MaterialSize
        {
            get => _MaterialSize;
            set => SetProperty(ref _MaterialSize, value);
        }

        private int _Columns;
        public int Columns
        {
            get => _Columns;
            set
            {
                // For example, 15 is stored as 12 and -3 as 0.
                if (value < 0)
                    value = 0;
                else if (value > 12)
                    value = 12;

                SetProperty(ref _Columns, value);
            }
        }

        private int _LeftOffset;
        public int LeftOffset
        {
            get => _LeftOffset;
            set
            {
                // The offset limit of 11 is one below the span limit of 12.
                if (value < 0)
                    value = 0;
                else if (value > 11)
                    value = 11;

                SetProperty(ref _LeftOffset, value);
            }
        }

        private int _RightOffset;
        public int RightOffset
        {
            get => _RightOffset;
            set
            {
                if (value < 0)
                    value = 0;
                if (value > 11)
                    value = 11;

                SetProperty(ref _RightOffset, value);
            }
        }

        /// <summary>
        /// Goes through the setter, so clamping and change notification both apply.
        /// </summary>
        public MaterialColumnViewModel()
        {
            Columns = 1;
        }
    }
}
