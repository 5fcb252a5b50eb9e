/*
 * Finds the image files used to draw a device inside one or more folders: a thumbnail, a shell, a
 * hook or tube, per-side tube images and two kinds of attachment. The constructor turns the tube,
 * hook attachment and tube attachment enums and the ear side into file base names through the
 * private Get helpers and the nested constant classes. It then probes each folder on disk with
 * File.Exists. Every result is fixed at construction and exposed through read-only properties, and
 * a path that is never found stays null.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System.IO;
using System;
using System.Linq;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Device images.
    /// </summary>
    public class UIDeviceImagePaths : IUIDeviceImagePaths
    {
        /// <summary>
        /// These backing fields are readonly and set only inside the constructor's search loop.
        /// Each stays null until a matching file is found. Once set, a field is not replaced by a
        /// later folder, except that a file entry overwrites Thumbnail and Shell.
        /// </summary>
        private readonly string _ThumbnailPath;

        private readonly string _ShellPath;
        private readonly string _HookTubePath;
        private readonly string _TubePath;
        private readonly string _TubeSidePath;
        private readonly string _AttachmentPath;

        /// <summary>
        /// Gets the thumbnail path.
        /// </summary>
        /// <value>
        /// The thumbnail path.
        /// </value>
        public string ThumbnailPath
        {
            get => _ThumbnailPath;
        }

        /// <summary>
        /// Gets the shell path.
        /// </summary>
        /// <value>
        /// The shell path.
        /// </value>
        public string ShellPath
        {
            get => _ShellPath;
        }

        /// <summary>
        /// Gets the hook or tube path
        /// </summary>
        public string HookTubePath
        {
            // Holds the image named after the tube type itself, such as UP.png, or Volume.png for
            // Tubes.VC.
            get => _HookTubePath;
        }

        /// <summary>
        /// Gets the Tube Path.
        /// </summary>
        public string TubePath
        {
            // Filled from the hook attachment lookup in the Hook Attachments subfolder, not from
            // the tube type.
            get => _TubePath;
        }

        /// <summary>
        /// Gets the Tube Side path.
        /// </summary>
        public string TubeSidePath
        {
            // Uses the earSide passed to the constructor, while LeftTubePath and RightTubePath are
            // searched for both sides.
            get => _TubeSidePath;
        }

        /// <summary>
        /// Gets the attachment path.
        /// </summary>
        public string AttachmentPath
        {
            // Comes from the tube attachment lookup in the Tube Attachments subfolder.
            get => _AttachmentPath;
        }

        /// <summary>
        /// Gets the left tube path.
        /// </summary>
        public string LeftTubePath { get; }

        /// <summary>
        /// Gets the right tube path.
        /// </summary>
        public string RightTubePath { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIDeviceImagePaths"/> class.
        /// </summary>
        public UIDeviceImagePaths()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIDeviceImagePaths"/> class.
        /// </summary>
        /// <param name="paths">The paths.</param>
        public UIDeviceImagePaths(params string[] paths)
            : this(Tubes.None, HookAttachments.None, TubeAttachments.None, EarSide.None, paths)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIDeviceImagePaths"/> class.
        /// </summary>
        /// <param name="tube">The tube.</param>
        /// <param name="hookAttachment">The hook attachment.</param>
        /// <param name="attachment">The attachment.</param>
        /// <param name="earSide">The ear side.</param>
        /// <param name="paths">The paths.</param>
        public UIDeviceImagePaths(Tubes tube, HookAttachments hookAttachment, TubeAttachments attachment, EarSide earSide, params string[] paths)
        {
            // A null paths array leaves every image path null, the same as the parameterless
            // constructor.
            if (paths != null)
            {
                // Names are resolved once, before the loop, and a null name switches off its
                // lookup. This is how the paths-only constructor, which passes the None values,
                // skips the hook/tube, tube side and both attachment searches.
                string hookOrTube = this.GetHookOrTube(tube);
                string tubeSide = this.GetTubeSide(tube, earSide);
                string hookAttachmentName = this.GetHookAttachment(hookAttachment);
                string attachmentName = this.GetTubeAttachment(attachment);

                // Folders are scanned from last to first and each slot keeps the first file found,
                // so later entries in paths take priority. Example: paths = {base, override} with
                // Shell.png in both gives override/Shell.png.
                for (int i = paths.Length - 1; i >= 0; i--)
                {
                    var path = paths[i];
                    // Null or blank entries are skipped without ending the scan.
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        // GetFileName returns the last segment of the path: a folder entry gives
                        // the folder name, and a file entry gives the file name with its
                        // extension.
                        var key = Path.GetFileName(path);
                        // An entry whose last segment contains a dot is taken as an image file
                        // itself. It becomes both thumbnail and shell, overwriting any found so
                        // far, and the scan stops, so earlier entries are never searched. Example:
                        // {a/Device.png, dirB} searches dirB first, then sets Thumbnail and Shell
                        // to a/Device.png and keeps dirB's other finds.
                        if (key.Contains("."))
                        {
                            this._ThumbnailPath = path;
                            this._ShellPath = path;
                            break;
                        }
                        
                        if (string.IsNullOrWhiteSpace(this._ThumbnailPath))
                        {
                            // Each lookup joins the folder with a fixed base name and .png, for
                            // example folder/Thumbnail.png. The path is recorded only if the file
                            // exists on disk, so construction performs file system checks.
                            key = Path.Combine(path, $"{HIConstants.THUMBNAIL}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                this._ThumbnailPath = key;
                            }
                        }

                        if (string.IsNullOrWhiteSpace(this._ShellPath))
                        {
                            key = Path.Combine(path, $"{HIConstants.SHELL}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                this._ShellPath = key;
                            }
                        }

                        // The hook/tube image sits directly in the folder; for example, Tubes.VC
                        // looks for folder/Volume.png.
                        if (string.IsNullOrWhiteSpace(this._HookTubePath) && !string.IsNullOrWhiteSpace(hookOrTube))
                        {
                            key = Path.Combine(path, $"{hookOrTube}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                this._HookTubePath = key;
                            }
                        }

                        if (string.IsNullOrWhiteSpace(this._TubeSidePath) && !string.IsNullOrWhiteSpace(tubeSide))
                        {
                            // tubeSide has the form enum name, space, Left or Right; for example,
                            // Tubes.MP with EarSide.Right looks for MP Right.png.
                            key = Path.Combine(path, $"{tubeSide}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                this._TubeSidePath = key;
                            }
                        }

                        // The left and right images are searched on every pass with the same tube,
                        // whatever earSide was given, and each stays null unless its file exists.
                        if (string.IsNullOrWhiteSpace(LeftTubePath))
                        {
                            key = Path.Combine(path, $"{this.GetTubeSide(tube, EarSide.Left)}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                LeftTubePath = key;
                            }
                        }

                        if (string.IsNullOrWhiteSpace(RightTubePath))
                        {
                            key = Path.Combine(path, $"{this.GetTubeSide(tube, EarSide.Right)}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                RightTubePath = key;
                            }
                        }

                        if (string.IsNullOrWhiteSpace(this._TubePath) && !string.IsNullOrWhiteSpace(hookAttachmentName))
                        {
                            // Hook attachment images live one level down, for example folder/Hook
                            // Attachments/Comply.png for HookAttachments.Comply, and the result is
                            // stored in TubePath.
                            key = Path.Combine(path, DirectoryConstants.HOOK_ATTACHMENTS, $"{hookAttachmentName}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                this._TubePath = key;
                            }
                        }

                        if (string.IsNullOrWhiteSpace(this._AttachmentPath) && !string.IsNullOrWhiteSpace(attachmentName))
                        {
                            // For example, TubeAttachments.OpenAllFit looks for folder/Tube
                            // Attachments/Open AllFit.png, and the result is stored in
                            // AttachmentPath.
                            key = Path.Combine(path, DirectoryConstants.TUBE_ATTACHMENTS, $"{attachmentName}{DirectoryConstants.EXTENSION}");
                            if (File.Exists(key))
                            {
                                this._AttachmentPath = key;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the type of the hook or tube.
        /// </summary>
        /// <param name="tube">The type.</param>
        /// <returns></returns>
        private string GetHookOrTube(Tubes tube)
        {
            // Maps the tube enum to the base name of its hook or tube image. Only Tubes.VC differs
            // from its enum name, mapping to Volume. Any other value returns null, which switches
            // that lookup off.
            switch (tube)
            {
                case Tubes.UP:
                    return HookAndTubeConstants.UP;

                case Tubes.HP:
                    return HookAndTubeConstants.HP;

                case Tubes.MP:
                    return HookAndTubeConstants.MP;

                case Tubes.LP:
                    return HookAndTubeConstants.LP;

                case Tubes.MaRIE:
                    return HookAndTubeConstants.MaRIE;

                case Tubes.BR:
                    return HookAndTubeConstants.BR;

                case Tubes.Hook:
                    return HookAndTubeConstants.HOOK;

                case Tubes.HookM:
                    return HookAndTubeConstants.HOOK_M;

                case Tubes.Tube:
                    return HookAndTubeConstants.TUBE;

                case Tubes.VC:
                    return HookAndTubeConstants.VC;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the type of the tube side.
        /// </summary>
        /// <param name="tube">The tube.</param>
        /// <param name="earSide">The ear side.</param>
        /// <returns></returns>
        private string GetTubeSide(Tubes tube, EarSide earSide)
        {
            // Only the six sided tube types get a side-specific name, and only for Left or Right.
            // Any other side, and any other tube, yields null. The name is built from
            // tube.ToString(), the enum name, not from the HookAndTubeConstants values.
            switch (tube)
            {
                case Tubes.UP:
                case Tubes.HP:
                case Tubes.MP:
                case Tubes.LP:
                case Tubes.MaRIE:
                case Tubes.BR:
                    switch (earSide)
                    {
                        case EarSide.Left:
                            return $"{tube.ToString()} {TubeSideConstants.LEFT}";

                        case EarSide.Right:
                            return $"{tube.ToString()} {TubeSideConstants.RIGHT}";

                        default:
                            return null;
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the hook attachment.
        /// </summary>
        /// <param name="hookAttachment">The hook attachment.</param>
        /// <returns></returns>
        private string GetHookAttachment(HookAttachments hookAttachment)
        {
            // Returns the file base name of a hook attachment image; unlisted values, None
            // included, return null.
            switch (hookAttachment)
            {
                case HookAttachments.Canal:
                    return HookAttachmentConstants.CANAL;

                case HookAttachments.Comply:
                    return HookAttachmentConstants.COMPLY;

                case HookAttachments.Hollow:
                    return HookAttachmentConstants.HOLLOW;

                case HookAttachments.Skeleton:
                    return HookAttachmentConstants.SKELETON;

                case HookAttachments.FullShell:
                    return HookAttachmentConstants.FULLSHELL;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the attachment.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <returns></returns>
        private string GetTubeAttachment(TubeAttachments attachment)
        {
            // Follows the same pattern for tube attachments; the AllFit variants map to names
            // containing a space, such as Tulip AllFit.
            switch (attachment)
            {
                case TubeAttachments.Canal:
                    return AttachmentConstants.CANAL;

                case TubeAttachments.Custom:
                    return AttachmentConstants.CUSTOM;

                case TubeAttachments.Encased:
                    return AttachmentConstants.ENCASED;

                case TubeAttachments.Hollow:
                    return AttachmentConstants.HOLLOW;

                case TubeAttachments.Open:
                    return AttachmentConstants.OPEN;

                case TubeAttachments.Closed:
                    return AttachmentConstants.CLOSED;

                case TubeAttachments.Power:
                    return AttachmentConstants.POWER;

                case TubeAttachments.Tulip:
                    return AttachmentConstants.TULIP;

                case TubeAttachments.BR:
                    return AttachmentConstants.BR;

                case TubeAttachments.OpenAllFit:
                    return AttachmentConstants.OPEN_ALLFIT;

                case TubeAttachments.TulipAllFit:
                    return AttachmentConstants.TULIP_ALLFIT;

                case TubeAttachments.VentedAllFit:
                    return AttachmentConstants.VENTED_ALLFIT;

                case TubeAttachments.SleeveAllFit:
                    return AttachmentConstants.SLEEVE_ALLFIT;

                case TubeAttachments.PowerAllFit:
                    return AttachmentConstants.POWER_ALLFIT;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Unset paths print as empty text, and LeftTubePath and RightTubePath are not
            // included. The Tube label shows TubePath, which holds the hook attachment image.
            return $"Shell: {this.ShellPath} | Thumbnail: {this.ThumbnailPath} | Tube: {this.TubePath} | Tube Side: {this.TubeSidePath} | Hook: {this.HookTubePath} | Attachment: {this.AttachmentPath}";
        }

        /// <summary>
        /// Direcoty constants.
        /// </summary>
        internal class DirectoryConstants
        {
            /// <summary>
            /// Subfolder names and the single image extension used to build every probed path.
            /// </summary>
            public const string HOOK_ATTACHMENTS = "Hook Attachments";
            public const string TUBE_ATTACHMENTS = "Tube Attachments";
            public const string ATTACHMENTS = "Attachments";
            public const string EXTENSION = ".png";
        }

        /// <summary>
        /// Hook and tube constants
        /// </summary>
        internal class HookAndTubeConstants
        {
            public const string UP = "UP";
            public const string HP = "HP";
            public const string MP = "MP";
            public const string LP = "LP";
            public const string MaRIE = "MaRIE";
            public const string TUBE = "Tube";
            public const string HOOK = "Hook";
            public const string HOOK_M = "HookM";
            public const string VC = "Volume";
            public const string BR = "BR";
        }

        /// <summary>
        /// Tube side constants for UI
        /// </summary>
        internal class TubeSideConstants
        {
            /// <summary>
            /// Appended after a space to the tube enum name to form side-specific file names.
            /// </summary>
            public const string RIGHT = "Right";
            public const string LEFT = "Left";
        }

        /// <summary>
        /// Hook attachment constants
        /// </summary>
        internal class HookAttachmentConstants
        {
            public const string CANAL = "Canal";
            public const string COMPLY = "Comply";
            public const string HOLLOW = "Hollow";
            public const string SKELETON = "Skeleton";
            public const string FULLSHELL = "FullShell";
        }

        /// <summary>
        /// Attachment constants 
        /// </summary>
        internal class AttachmentConstants
        {
            public const string CANAL = "Canal";
            public const string CUSTOM = "Custom";
            public const string ENCASED = "Encased";
            public const string HOLLOW = "Hollow";
            public const string OPEN = "Open";
            public const string CLOSED = "Closed";
            public const string POWER = "Power";
            public const string TULIP = "Tulip";
            public const string BR = "BR";
            public const string OPEN_ALLFIT = "Open AllFit";
            public const string TULIP_ALLFIT = "Tulip AllFit";
            public const string VENTED_ALLFIT = "Vented AllFit";
            public const string SLEEVE_ALLFIT = "Sleeve AllFit";
            public const string POWER_ALLFIT = "Power AllFit";
        }

        /// <summary>
        /// HI constants
        /// </summary>
        internal class HIConstants
        {
            /// <summary>
            /// Fixed base names probed in every folder for the shell and thumbnail images.
            /// </summary>
            public const string SHELL = "Shell";
            public const string THUMBNAIL = "Thumbnail";
        }
    }
}
