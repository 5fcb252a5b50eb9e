/*
 * Backs a host with the XML file named by the PreviousXMLHostFile application preference. It
 * rereads that file on every InitializeHost call, and when the file is absent it creates it
 * through the base Save.
 */
namespace CyveZo.Fuse2.XML;

using System;
using System.IO;
using System.Threading.Tasks;

using DRANOZA.Fitting.Preferences;

using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.XML.Host;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

public class LegacyXMLHost : XMLHostBase
{
    protected override string FileName { get; set; }

    public LegacyXMLHost(IConfigMan configManager, IHostHelper hostHelper, ICyveZoLogger logger, IPreferenceService preferenceService) : base(hostHelper, logger, preferenceService)
    {
        FileName = configManager.GetApplicationPreference("PreviousXMLHostFile");
    }

    public override Task<bool> InitializeHost()
    {
        bool retVal = false;
        try
        {
            // A missing file is written out first instead of loaded, so the result is whatever the
            // base Save reports.
            if (!File.Exists(FileName))
            {
                return Save();
            }

            if (File.Exists(FileName))
            {
                MainDocument = System.Xml.Linq.XDocument.Load(FileName, System.Xml.Linq.LoadOptions.PreserveWhitespace);
                retVal = true;
            }
        }
        catch (Exception ex)
        {
            // Any load or save exception is logged, and the method then reports false.
            CyveZo.Fuse3.Logging.CyveZoLogger.Instance.LogException(ex);
        }

        return Task.FromResult(retVal);
    }
}
