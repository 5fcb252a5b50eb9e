using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// A slide show: its pictures in order, one of them selected.
    /// </summary>
    public class ImagePresenter : AssetPresenter, IDisposable
    {
        private readonly ObservableCollection<ImageAsset> _ImageAssets = new ObservableCollection<ImageAsset>();
        private int _SelectedIndex;

        public ObservableCollection<ImageAsset> ImageAssets
        {
            get { return _ImageAssets; }
        }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                _SelectedIndex = value;
                NotifyChange("SelectedIndex");
            }
        }

        public override void Parse(XElement source)
        {
            if (source == null) return;

            base.Parse(source);

            try
            {
                XElement imageAssets = source.Element(ImagePresenterXml.ImageAssetsElement);
                if (imageAssets != null)
                {
                    // Pictures are appended to those already held.
                    foreach (XElement element in imageAssets.Elements(ImagePresenterXml.ImageAssetElement))
                    {
                        var imageAsset = new ImageAsset();
                        imageAsset.Parse(element);
                        _ImageAssets.Add(imageAsset);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
                throw;
            }
        }

        protected override XElement GetElement()
        {
            XElement assetElement = base.GetElement();
            assetElement?.Add(new XElement(ImagePresenterXml.ImageAssetsElement, _ImageAssets.Select(i => i.ToXML())));
            return assetElement;
        }
    }
}
