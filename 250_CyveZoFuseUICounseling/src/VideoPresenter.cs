using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Presenter of video assets.
    /// </summary>
    public class VideoPresenter : AssetPresenter, IDisposable
    {
        #region Internal types

        /// <summary>
        /// Constants for the presenter's properties' names.
        /// </summary>
        private static class PropertyNames
        {
            /// <summary>
            /// Name of the VideoName property.
            /// </summary>
            public const string VideoName = "VideoName";

            /// <summary>
            /// Name of the VideoPath property.
            /// </summary>
            public const string VideoPath = "VideoPath";
        }

        #endregion Internal types

        #region Private variables

        /// <summary>
        /// Holds all information about the video asset.
        /// </summary>
        private AssetInfo _VideoInfo;

        /// <summary>
        /// The file name of the video asset.
        /// </summary>
        private string _VideoName;

        /// <summary>
        /// Holds the value of whether the video is seekable
        /// </summary>
        private bool _IsVideoSeekable = true;

        /// <summary>
        /// Holds the value of whether the first frame of the video should be shown, even though no one have pressed 'play'.
        /// </summary>
        private bool _ShowFirstFrame;

        #endregion Private variables

        #region Construction and initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoPresenter"/> class.
        /// </summary>
        public VideoPresenter()
        {
            // The info is created before the handler is attached, so the handler sees only later
            // changes; Dispose relies on this field never being null.
            _VideoInfo = new AssetInfo( AssetType.Video );
            _VideoName = string.Empty;

            // Any change of the info, such as its Path, changes the combined path, so VideoPath is
            // re-announced.
            _VideoInfo.PropertyChanged += VideoInfoPropertyChanged;
            // The presenter listens to its own notifications so that every VideoName change also
            // raises VideoPath.
            PropertyChanged += VideoPresenterPropertyChanged;
        }

        #endregion Construction and initialization

        #region Properties

        /// <summary>
        /// Gets the information about the video.
        /// </summary>
        /// <value>The information.</value>
        public AssetInfo VideoInfo
        {
            get
            {
                return _VideoInfo;
            }
        }

        /// <summary>
        /// The file name of the video asset.
        /// </summary>
        public string VideoPath
        {
            get 
            {
                // Example: a path "Assets\Video" and name "intro.wmv" give
                // "Assets\Video\intro.wmv"; with an empty name the result is the folder path
                // alone.
                return Path.Combine( _VideoInfo.Path, _VideoName );
            }
        }

        /// <summary>
        /// Gets or sets the name of the video.
        /// </summary>
        /// <value>The name of the video.</value>
        public string VideoName
        {
            get
            { 
                return _VideoName; 
            }

            set
            {
                // Equals is called on the stored name, so the field must never become null; it
                // starts as an empty string and the setter stores whatever is passed.
                if( !_VideoName.Equals( value ) )
                {
                    _VideoName = value;
                    // VideoPath is raised here and again by VideoPresenterPropertyChanged, so
                    // listeners can receive it twice for one change.
                    NotifyChange( PropertyNames.VideoName );
                    NotifyChange( PropertyNames.VideoPath );
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is video seekable.
        /// </summary>
        /// <value><c>true</c> if this instance is video seekable; otherwise, <c>false</c>.</value>
        public bool IsVideoSeekable
        {
            get
            {
                return _IsVideoSeekable;
            }

            set
            {
                _IsVideoSeekable = value;
                // The name raised here matches the property name, so bindings to
                // IsVideoSeekable are refreshed by this notification.
                NotifyChange( "IsVideoSeekable" );
            }
        }

        /// <summary>
        /// ShowFirstFrame determines if the first frame in the video is shown even though no one has pushed 'play'...
        /// </summary>
        public bool ShowFirstFrame
        {
            get
            {
                return _ShowFirstFrame;
            }

            set
            {
                _ShowFirstFrame = value;
                NotifyChange( "ShowFirstFrame" );
            }
        }

        #endregion Properties

        #region Parse and Serialize

        /// <summary>
        /// Reads the VideoName attribute and the VideoInfo element written by GetElement; missing
        /// parts leave the current values unchanged.
        /// </summary>
        public override void Parse( XElement source )
        {
            if( source == null )
            {
                return;
            }

            // The base presenter reads its own part of the element before the video-specific
            // attributes are read.
            base.Parse( source );

            try
            {
                //// let the property do the parse.
                XAttribute videoName = source.Attribute( "VideoName" );
                if( videoName != null )
                {
                    VideoName = videoName.Value;
                }

                XElement videoInfo = source.Element( "VideoInfo" );
                if(videoInfo != null)
                {
                    XAttribute languageNeutral = videoInfo.Attribute("IsLanguageNeutral");
                    if( languageNeutral != null )
                    {
                        // The value is lower-cased first because XmlConvert accepts only "true",
                        // "false", "1" and "0"; "True" as written by XAttribute would otherwise
                        // fail.
                        VideoInfo.IsLanguageNeutral = XmlConvert.ToBoolean( languageNeutral.Value.ToLower() );
                        // The path is recomputed only when the flag is present, since the asset
                        // folder depends on whether the video is language-neutral.
                        VideoInfo.Path = AssetInfo.GetPathForAsset( VideoInfo );
                    }
                }
            }
            catch( Exception e )
            {
                ExceptionHandler.HandleException( e );
                // The error is handled and then rethrown, so callers still see the failure; "throw
                // e" resets the stack trace to this method.
                throw e;
            }
        }

        protected override XElement GetElement()
        {
            XElement iconInfo = base.GetElement();
            if( iconInfo != null )
            {
                // A null name is written as an empty attribute so that the attribute is always
                // present for Parse.
                string teacher = ( VideoName == null ) ? string.Empty : VideoName;
                iconInfo.Add( new XAttribute( "VideoName", teacher ) );

                iconInfo.Add( 
                    new XElement( 
                        "VideoInfo",
                        new XAttribute( "IsLanguageNeutral", VideoInfo.IsLanguageNeutral ) ) );
            }

            return iconInfo;
        }

        #endregion Parse and Serialize

        #region Private methods

        #region Eventhandling

        /// <summary>
        /// Any property change on the video info may move the file location, so VideoPath is raised
        /// regardless of which property changed.
        /// </summary>
        private void VideoInfoPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            NotifyChange( PropertyNames.VideoPath );
        }

        private void VideoPresenterPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            string property = e.PropertyName;

            if( property != null )
            {
                if( property.Equals( PropertyNames.VideoName ) )
                {
                    NotifyChange( PropertyNames.VideoPath );
                }
            }
        }

        #endregion Eventhandling

        #endregion Private methods

        #region Dispose

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _VideoInfo.Dispose();
        }

        #endregion Dispose
    }
}
