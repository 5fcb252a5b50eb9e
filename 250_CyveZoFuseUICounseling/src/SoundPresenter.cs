/*
 * Presents a list of sound assets with one of them selected. Reads and writes of Notes go to the
 * selected asset and fall back to the base notes when the index is out of range. Parse appends
 * assets read from a SoundAssets child element, and GetElement writes them back under the base
 * element. Dispose releases the base first and then each asset.
 */
namespace CyveZo.Fuse.UI.Counseling
{
	using CyveZo.Fuse.UI.Support;
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Controls;
	using System.Xml.Linq;
	using CyveZo.Fuse.Support;

	public class SoundPresenter : AssetPresenter, IDisposable
	{
		#region Fields

		private ObservableCollection<SoundAsset> _SoundAssets;
		private int _SelectedIndex;
		private static class PropertyNames
		{
			public const string Notes = "Notes";
		}

		#endregion

		#region Constructors

		public SoundPresenter()
		{
			this._SoundAssets = new ObservableCollection<SoundAsset>();
			this._SelectedIndex = 0;
		}

		#endregion

		#region Properties

		public int SelectedIndex
		{
			get
			{
				return this._SelectedIndex;
			}
			set
			{
				// The index is not range-checked; an out-of-range value only makes Notes fall back
				// to the base. The change is raised for Notes because the selection decides which
				// notes are shown.
				this._SelectedIndex = value;
				this.NotifyChange(PropertyNames.Notes);
			}
		}
		public ObservableCollection<SoundAsset> SoundAssets
		{
			get
			{
				return this._SoundAssets;
			}
		}

		public override string Notes
		{
			get
			{
				// For example, with 3 assets and SelectedIndex 3 or -1, the base notes are
				// returned.
				if (this._SoundAssets.Count > 0 && this.SelectedIndex > -1 &&
					(this.SelectedIndex < this._SoundAssets.Count))
					return this._SoundAssets[this.SelectedIndex].Notes;

				return base.Notes;
			}
			set
			{
				if (this._SoundAssets.Count > 0 && this.SelectedIndex > -1 &&
					(this.SelectedIndex < this._SoundAssets.Count))
				{
					this._SoundAssets[this.SelectedIndex].Notes = value;
					this.NotifyChange(PropertyNames.Notes);
				}
				else
					base.Notes = value;
			}
		}

		#endregion

		#region Methods

		public override void Parse(XElement source)
		{
			if (source == null) return;

			base.Parse(source);

			try
			{
				XElement soundAssets = source.Element("SoundAssets");

				if (soundAssets != null)
				{
					// Assets are added to the existing collection without clearing it, so parsing
					// twice duplicates them.
					foreach (XElement soundAsset in soundAssets.Elements("SoundAsset").Select(n => n))
					{
						var soundAssetItem = new SoundAsset();

						soundAssetItem.Parse(soundAsset);

						this._SoundAssets.Add(soundAssetItem);
					}
				}
			}
			catch (Exception exc)
			{
				ExceptionHandler.HandleException(exc);
				throw exc;
			}
		}

		protected override XElement GetElement()
		{
			XElement assetElement = base.GetElement();

			if (assetElement != null)
			{
				var soundAssets = new XElement("SoundAssets");

				assetElement.Add(soundAssets);

				foreach (var soundAsset in this._SoundAssets)
				{
					// Assets whose XML is null are skipped, but the SoundAssets element is still
					// added even when it ends up empty.
					var se = soundAsset.ToXML();

					if (se != null)
					{
						soundAssets.Add(se);
					}
				}
			}

			return assetElement;
		}

		protected override CyveZo.Fuse.UI.Support.NavigationObject CloneInstance()
		{
			var notes = base.CloneInstance();
			var soundPresenter = notes as SoundPresenter;

			if (soundPresenter != null)
			{
				// The index is copied first so the Notes setter targets the same position in the
				// clone; if the clone has no asset there, the notes go to its base notes.
				soundPresenter.SelectedIndex = this.SelectedIndex;
				soundPresenter.Notes = this.Notes;
				return soundPresenter;
			}
			else return notes;
		}

		public override void Dispose()
		{
			base.Dispose();

			foreach (var soundAsset in this._SoundAssets)
			{
				soundAsset.Dispose();
			}
		}

		#endregion
	}
}
