/*
 * Handshake signal exchanging protocol, component and app versions plus feature flags. The three
 * nullable flags stay null unless given, so "not stated" can be told apart from false. Two static
 * helpers read version strings: one from the running assembly's name, the other from the file
 * version of a contracts DLL expected in the same folder.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CyveZo.XPlatform.OpenTok.Signals;

public class HandShakeInfo : BaseSignal
{
    public const string PROTOCOL_VERSION = "1.0";

    public const string REMOTECOMMUNICATION_CONTRACTS_NAME = "CyveZo.XPlatform.RemoteCommunication.Contracts.dll";

    public string ProtocolVersion { get; set; }

    public string JALLERIXVersion { get; set; }

    public string AppVersion { get; set; }

    public string RatatoskVersion { get; set; }

    public bool IsDemoMode { get; set; }

    public bool TSGEnabled { get; set; }

    public bool? UseCDI { get; set; }

    public bool? CanHandleWriteWithoutResponse { get; set; }

    /// <summary>
    /// SignalPacket treats a null encoding flag like true, so if this value is passed there unset,
    /// packets are Base64 encoded.
    /// </summary>
    public bool? ShouldBase64Encode { get; set; }

     public HandShakeInfo(
         string sender,
         string protocolVersion,
         string jallerixVersion,
         string appVersion,
         string ratatoskVersion,
         bool isDemoMode,
         bool tsgEnabled,
         bool? useCDI = null,
         bool? canHandleWriteWithoutResponse = null,
         bool? shouldBase64Encode = null
     )
        : base(sender)
    {
        this.ProtocolVersion = protocolVersion;
        this.JALLERIXVersion = jallerixVersion;
        this.AppVersion = appVersion;
        this.RatatoskVersion = ratatoskVersion;
        this.IsDemoMode = isDemoMode;
        this.TSGEnabled = tsgEnabled;
        this.UseCDI = useCDI;
        this.CanHandleWriteWithoutResponse = canHandleWriteWithoutResponse;
        this.ShouldBase64Encode = shouldBase64Encode;
    }

    /// <summary>
    /// The null-conditional chain returns null rather than throwing if the name or version is
    /// missing.
    /// </summary>
    public static string GetAssemblyVersion() => Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();

    public static string GetRatatoskVersion()
    {
        // Starting from empty means any failed check below (no location, no folder, no file)
        // returns an empty string.
        string version = string.Empty;
        Assembly asm = Assembly.GetExecutingAssembly();
        // Location is empty for assemblies loaded from bytes or bundled into a single file, which
        // ends up as an empty version.
        string path = asm?.Location;
        if (!string.IsNullOrEmpty(path))
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                string remoteCommunicationComponets = Path.Combine(dir, REMOTECOMMUNICATION_CONTRACTS_NAME);
                if (File.Exists(remoteCommunicationComponets))
                {
                    // FileVersion comes from the DLL's version resource and can itself be null if
                    // the file has none.
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(remoteCommunicationComponets);
                    version = versionInfo.FileVersion;
                }
            }
        }

        return version;
    }
}
