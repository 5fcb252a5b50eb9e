/*
 * Item with a content, a tooltip and a width and height of type MaterialAllSizes, which can change
 * only through the Set methods. When IsUniform is true, setting either dimension copies it to the
 * other.
 */
using System.Windows;

namespace CyveZo.Fuse3.Material
{
    public class MaterialItem : MaterialBindableBaseViewModel, IMaterialItem
    {
        #region Public properties

        private MaterialAllSizes _MaterialWidth;
        public MaterialAllSizes MaterialWidth
        {
            get => this._MaterialWidth;
            private set => this.SetProperty(ref this._MaterialWidth, value);
        }

        private MaterialAllSizes _MaterialHeight;
        public MaterialAllSizes MaterialHeight
        {
            get => this._MaterialHeight;
            private set => this.SetProperty(ref this._MaterialHeight, value);
        }

        private bool _IsUniform;
        public bool IsUniform
        {
            get => this._IsUniform;
            private set => this.SetProperty(ref this._IsUniform, value);
        }

        private object _Content;
        public object Content
        {
            get => this._Content;
            set => this.SetProperty(ref this._Content, value);
        }

        private object _ToolTip;
        public object ToolTip
        {
            get => this._ToolTip;
            set => this.SetProperty(ref this._ToolTip, value);
        }

        #endregion Public properties

        /// <summary>
        /// Items built this way are uniform.
        /// </summary>
        public MaterialItem()
            : this(true)
        {
        }

        public MaterialItem(bool isUniform)
        {
            this.IsUniform = isUniform;
        }

        #region Public methods

        /// <summary>
        /// For a uniform item, height follows the new width.
        /// </summary>
        public void SetWidth(MaterialAllSizes width)
        {
            this.MaterialWidth = width;
            if (this.IsUniform)
            {
                this.MaterialHeight = this.MaterialWidth;
            }
        }

        public void SetHeight(MaterialAllSizes height)
        {
            this.MaterialHeight = height;

            if (this.IsUniform)
            {
                this.MaterialWidth = this.MaterialHeight;
            }
        }

        /// <summary>
        /// IsUniform is cleared first; otherwise SetHeight would copy height into width, so
        /// SetWidthAndHeight(A, B) would leave both as B. The item stays non-uniform afterwards.
        /// </summary>
        public void SetWidthAndHeight(MaterialAllSizes width, MaterialAllSizes height)
        {
            this.IsUniform = false;

            this.SetWidth(width);
            this.SetHeight(height);
        }

        /// <summary>
        /// Height takes the width whichever flag is passed, so even false leaves them equal at that
        /// moment.
        /// </summary>
        public void SetIsUniformByWidth(bool isUniform)
        {
            this.IsUniform = isUniform;
            this.MaterialHeight = this.MaterialWidth;
        }

        public void SetIsUniformByHeight(bool isUniform)
        {
            this.IsUniform = isUniform;
            this.MaterialWidth = this.MaterialHeight;
        }
        #endregion Public methods
    }
}
