using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.UI.Counseling
{
	/// <summary>
	/// Represents an audio, image or video file.
	/// </summary>
	public class AssetInfo : INotifyPropertyChanged, IDisposable
	{
		#region Static Members & Event Handlers

		static AssetInfo()
		{
			// Every instance stays referenced here until Dispose removes it, so an undisposed
			// instance stays reachable and keeps receiving path updates.
			_AssetList = new List<AssetInfo>();
			ConfigMan.Instance.PathsChanged += PathsChanged;
		}

		private static void PathsChanged(object sender, EventArgs e)
		{
			// Path notifications from this loop must not create or dispose an AssetInfo, because
			// changing the list during the foreach throws InvalidOperationException.
			foreach (AssetInfo asset in _AssetList)
				asset.Path = GetPathForAsset(asset);
		}

		/// <summary>
		/// Gets the full path to the specified Asset type.
		/// </summary>
		/// <param name="asset">The <see cref="AssetInfo"/> to obtain the path for.</param>
		public static string GetPathForAsset(AssetInfo asset)
		{
			string path = String.Empty;

			ConfigMan cfgMan = ConfigMan.Instance;

			// An AssetType outside these cases gives an empty path.
			switch (asset.AssetType)
			{
				case AssetType.Audio:
					path = asset.IsLanguageNeutral ? cfgMan.CounselingCommonAudioPath : cfgMan.CounselingLocalizedAudioPath;
					break;
				case AssetType.Video:
					path = asset.IsLanguageNeutral ? cfgMan.CounselingCommonVideoPath : cfgMan.CounselingLocalizedVideoPath;
					break;
				case AssetType.Image:
					path = asset.IsLanguageNeutral ? cfgMan.CounselingCommonImagesPath : cfgMan.CounselingLocalizedImagesPath;
					break;
			}

			return path;
		}

		#endregion

		#region Fields

		AssetType _AssetType;
		bool _IsLanguageNeutral;
		string _Path;

		/// <summary>
		/// List used to contain all instances of <see cref="AssetInfo"/>. Used to ensure
		/// the path is properly updated when <see cref="Fuse.Config.ConfigMan.PathsChanged"/>
		/// event fires.
		/// </summary>
		static List<AssetInfo> _AssetList;

		#endregion

		#region Construction

		public AssetInfo() : this(AssetType.Image) { }

		public AssetInfo(AssetType type)
		{
			_AssetType = type;
			_IsLanguageNeutral = true;
			_Path = GetPathForAsset(this);

			// The path is recomputed when AssetType or IsLanguageNeutral is set or the configured
			// paths change.
			_AssetList.Add(this);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Type of asset file this instance represents, i.e. Audio, Video or Image.
		/// </summary>
		public AssetType AssetType
		{
			get { return _AssetType; }
			set
			{
				if (_AssetType != value)
				{
					_AssetType = value;

					// The path is recomputed before AssetType is announced, so listeners get the
					// Path change first.
					this.Path = GetPathForAsset(this);

					NotifyChange(PropertyNames.AssetType);
				}
			}
		}

		/// <summary>
		/// Represents whether this AssetInfo is a language neutral resource.
		/// </summary>
		public bool IsLanguageNeutral
		{
			get { return _IsLanguageNeutral; }
			set
			{
				// There is no equality check, so every set recomputes the path and raises both
				// notifications.
				_IsLanguageNeutral = value;

				this.Path = GetPathForAsset(this);

				NotifyChange(PropertyNames.IsLanguageNeutral);
			}
		}

		/// <summary>
		/// Full path to the file. It is updated whenever the <see cref="AssetType"/> or
		/// <see cref="IsLanguageNeutral"/> property changes.
		/// </summary>
		public string Path
		{
			get { return _Path; }
			set
			{
				_Path = value;
				NotifyChange(PropertyNames.Path);
			}
		}

		#endregion

		#region INotifyPropertyChanged members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyChange(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		/// <summary>
		/// These strings must match the property names for bound views to refresh.
		/// </summary>
		private static class PropertyNames
		{
			public const string IsLanguageNeutral = "IsLanguageNeutral";
			public const string Path = "Path";
			public const string AssetType = "AssetType";
		}

		#region IDisposable Members

		/// <summary>
		/// Removes this instance from the global list of <see cref="AssetInfo"/> instances.
		/// </summary>
		public void Dispose()
		{
			_AssetList.Remove(this);
		}

		#endregion
	}
}
