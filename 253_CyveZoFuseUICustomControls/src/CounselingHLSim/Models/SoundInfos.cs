/*
 * Fills the collection on construction from up to two HLSim XML files. The first sits in a folder
 * named for the current language under the HLSim path; the second sits in the language-independent
 * folder. Each file that exists adds its sound assets, so the language-specific entries come first
 * and both sets are kept.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
    public class SoundInfos : ObservableCollection<SoundInfo>
    {
        public SoundInfos()
            : base()
        {
            LoadSounds();
        }

		#region Sounds
		private void LoadSounds()
		{
			string Market = ConfigMan.Instance.GetAppPreference("Market").Trim();

			var path = Path.Combine(ConfigMan.Instance.GetAppPreference(CounselingToolConstants.HLSIM_PATH), ConfigMan.Instance.StrServiceManager.Language);

			var fullPathName = Path.Combine(path, CounselingToolConstants.hlSimFile);


			if (File.Exists(fullPathName))
			{
				LoadHLSimFile(fullPathName, path);
			}

			var definedPath = ConfigMan.Instance.GetAppPreference(CounselingToolConstants.HLSIM_LANGUAGE_INDEPENDENT_PATH);
			var defineFullPathName = Path.Combine(definedPath, CounselingToolConstants.hlSimFile);

			if (File.Exists(defineFullPathName))
			{
				LoadHLSimFile(defineFullPathName, definedPath);
			}
		}

		private void LoadHLSimFile(String fullPath, String path)
		{
			var document = XDocument.Load(fullPath);
			// Matches SoundAsset elements at any depth, not only direct children of the root.
			var nodes = document.DescendantNodes().OfType<XElement>().Where(n => n.Name == CounselingToolConstants.SoundAsset);

			foreach (var node in nodes)
			{
				var info = new SoundInfo();
				info.Parse(node);
				// The sound path is resolved against the folder of the file the entry came from.
				info.SoundPath = Path.Combine(path, info.SoundName);
				this.Add(info);
			}
		}
		#endregion
	}
}
