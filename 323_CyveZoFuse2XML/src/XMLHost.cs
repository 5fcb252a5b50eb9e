/*
 * Backs the default host with the XML file named by the XMLHostFile application preference,
 * loading it into MainDocument at most once per instance. After a successful InitializeHost, later
 * calls return true without touching the file. A missing file still counts as initialized, so the
 * first save creates it.
 */
namespace CyveZo.Fuse2.XML;

using System;
using System.IO;
using System.Xml.Linq;
using System.Threading.Tasks;

using DRANOZA.Fitting.Preferences;

using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.XML.Host;
using CyveZo.XPlatform.Logging.Interfaces;

public class XMLHost : XMLHostBase
{
    bool _IsInitialized;
    private Fuse3.Logging.Interfaces.ICyveZoLogger _Logger;

    protected override string FileName { get; set; }

    public XMLHost(IConfigMan configManager, IHostHelper hostHelper, ICyveZoLogger logger, IPreferenceService preferenceService) : base(hostHelper, logger, preferenceService)
    {
        _IsInitialized = false;
        _Logger = logger;
        FileName = configManager.GetApplicationPreference("XMLHostFile");
    }

    public override Task<bool> InitializeHost()
    {
        // Using task to ensure extensibility of this method for other hosts.
        bool retVal = false;
        try
        {
            if (_IsInitialized)
            {
                _Logger.Log(GetType().Name + " " + "Host already initialized", Category.Debug);
                retVal = true; // don't reinitialize host unnecessarily
            }
            else if (File.Exists(FileName))
            {
                MainDocument = XDocument.Load(FileName, LoadOptions.PreserveWhitespace);
                // Set only after Load succeeds, so a parse or IO failure leaves the host
                // uninitialized and the next call tries again.
                _IsInitialized = true;
                retVal = true;
                _Logger.Log(GetType().Name + " " + "Host initialized", Category.Debug);
            }
            else
            {
                // MainDocument is not assigned on this path, so it keeps whatever the base class
                // already holds.
                _Logger.Log(FileName + " not found.", Category.Warn);
                _IsInitialized = true;
                retVal = true; // Initialize with empty document, first save will create the file
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and the method returns false.
            CyveZo.Fuse3.Logging.CyveZoLogger.Instance.LogException(ex);
        }
        return Task.FromResult(retVal);
    }
}
