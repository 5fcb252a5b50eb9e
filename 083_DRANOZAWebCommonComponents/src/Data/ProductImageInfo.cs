/*
 * Builds, once in its constructor, the image paths shown for a product's receiver: main shell,
 * thumbnail, tube, sided tube and attachment images. Every path is assembled from the static
 * BaseImagePath, FileExtension and Separator settings shared by all instances, so these must be
 * set before an instance is created. Legacy products reuse the receiver's own image file name.
 * Other products derive file names from the tube type and the ear piece attachments through the
 * private name helpers, each of which feeds GetImageUrl. Equality compares the resulting paths,
 * side and overlay flag.
 */
using CyveZo.XPlatform.Common;
using DRANOZA.Markets.Products;
using System;
using System.IO;

namespace DRANOZA.Web.CommonComponents.Data
{
    public class ProductImageInfo : IEquatable<ProductImageInfo>
    {
        public const string OPEN_ALLFIT = "Open AllFit";
        public const string TULIP_ALLFIT = "Tulip AllFit";
        public const string VENTED_ALLFIT = "Vented AllFit";
        public const string SLEEVE_ALLFIT = "Sleeve AllFit";
        public const string POWER_ALLFIT = "Power AllFit";

        /// <summary>
        /// Shared by all instances; changing it later does not alter instances already built,
        /// because their URLs are computed only in the constructor.
        /// </summary>
        public static string BaseImagePath { get; set; } = string.Empty;
        public static string FileExtension { get; set; } = ".png";
        public static char Separator { get; set; } = Path.DirectorySeparatorChar;

        public EarSide Side { get; }
        public string MainImageUrl { get; set; }
        public string HookTubeUrl { get; set; }
        public string TubeSideUrl { get; set; }
        public string AttachmentUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public bool DisplayCrosOverlay { get; set; }

        /// <summary>
        /// Stored only; it takes no part in equality or hashing.
        /// </summary>
        public IconState IconState { get; }
        public ProductImageInfo(
            DRANOZA.Markets.Products.Product product,
            EarSide side = EarSide.None,
            DRANOZA.Markets.Products.Receiver receiver = null,
            bool showTubeAttachment = false,
            bool displayCrosOverlay = false,
            IconState iconState = IconState.None)
        {
            // With a null product every property keeps its default and all URLs stay null.
            if (product != null)
            {
                // An explicitly passed receiver wins over the product's current one; if both are
                // null, only Side, the overlay flag and IconState are set.
                receiver ??= product.CurrentReceiver;
                Side = side;
                DisplayCrosOverlay = displayCrosOverlay;
                IconState = iconState;

                if (receiver != null)
                {
                    if (product.IsLegacy())
                    {
                        SetImagePathsForLegacy(receiver);
                    }
                    else
                    {
                        var tubeType = product.GetTubeType(receiver);
                        // Hook attachments apply only to Hook and HookM tubes, and only when
                        // showTubeAttachment is set.
                        var hookAttachment = tubeType is (Tubes.Hook or Tubes.HookM) && showTubeAttachment
                            ? receiver?.EarPiece?.HookAttachment ?? HookAttachments.None
                            : HookAttachments.None;
                        // An UP tube always gets the Power attachment, even when
                        // showTubeAttachment is false.
                        var tubeAttachment = tubeType == Tubes.UP ? TubeAttachments.Power
                            : receiver?.EarPiece?.TubeAttachment is TubeAttachments attachment && showTubeAttachment
                                ? receiver.EarPiece.TubeAttachment
                                : TubeAttachments.None;

                        ThumbnailUrl = GetImageUrl(receiver, "Thumbnail") ?? GetImageUrl(receiver, "Shell");
                        MainImageUrl = GetImageUrl(receiver, "Shell");
                        // Tubes.None maps to an empty name, which GetImageUrl turns into a null
                        // HookTubeUrl.
                        HookTubeUrl = GetImageUrl(receiver, TubeName(tubeType));

                        // Otherwise TubeSideUrl stays null.
                        if (product.SupportsDetectableReceiver())
                        {
                            TubeSideUrl = GetImageUrl(receiver, SidedTubeName(tubeType));
                        }

                        // A hook attachment name takes priority over a tube attachment name; if
                        // both are null, GetImageUrl returns null. For an UP tube with no hook
                        // attachment, Power hits the default switch arm and gives "Tube
                        // Attachments" + separator + "Power".
                        AttachmentUrl = GetImageUrl(receiver, HookAttachmentName(hookAttachment) ?? TubeAttachmentName(tubeAttachment));
                    }
                }
            }
        }

        private void SetImagePathsForLegacy(DRANOZA.Markets.Products.Receiver receiver)
        {
            // Legacy paths skip BaseImagePath and FileExtension, so the file name is used as given
            // apart from a leading separator.
            string? fileName = receiver?.ImageFileName;

            if (!string.IsNullOrEmpty(fileName))
            {
                // With Separator '/', "a.png" becomes "/a.png" while "/a.png" is kept unchanged.
                string path = fileName.StartsWith(Separator) ? fileName : $"{Separator}{fileName}";
                ThumbnailUrl = path;
                MainImageUrl = path;
            }
        }

        private string? TubeAttachmentName(TubeAttachments tubeAttachment)
        {
            string? name = tubeAttachment switch
            {
                TubeAttachments.OpenAllFit => OPEN_ALLFIT,
                TubeAttachments.TulipAllFit => TULIP_ALLFIT,
                TubeAttachments.VentedAllFit => VENTED_ALLFIT,
                TubeAttachments.SleeveAllFit => SLEEVE_ALLFIT,
                TubeAttachments.PowerAllFit => POWER_ALLFIT,
                TubeAttachments.None => null,
                _ => Enum.GetName(tubeAttachment)
            };

            // None yields null, so no folder prefix is added and the caller gets no attachment
            // name.
            if (!string.IsNullOrEmpty(name))
            {
                name = $"Tube Attachments{Path.DirectorySeparatorChar}{name}";
            }

            return name;
        }

        private string? HookAttachmentName(HookAttachments hookAttachment)
        {
            string? name = hookAttachment switch
            {
                HookAttachments.Canal => "Canal",
                HookAttachments.Comply => "Comply",
                HookAttachments.Hollow => "Hollow",
                HookAttachments.Skeleton => "Skeleton",
                HookAttachments.FullShell => "FullShell",
                _ => null
            };

            // Any hook attachment outside the five listed values yields null, which lets the
            // caller fall back to the tube attachment.
            if (!string.IsNullOrEmpty(name))
            {
                name = $"Hook Attachments{Path.DirectorySeparatorChar}{name}";
            }

            return name;
        }
        private string? SidedTubeName(Tubes tubeType)
        {
            var side = Side == EarSide.Left ? "Left" : "Right";

            // Only tube types ordered from UP up to, but not including, Hook (the receivers) get a sided image,
            // so this relies on the Tubes enum order. Any side other than Left, including Unknown,
            // uses "Right".
            return tubeType is >= Tubes.UP and < Tubes.Hook
                ? $"{Enum.GetName(tubeType)} {side}"
                : null;
        }
        private string TubeName(Tubes tubeType)
        {
            return tubeType switch
            {
                Tubes.None => string.Empty,
                Tubes.VC => "Volume",
                _ => Enum.GetName(tubeType),
            };
        }

        /// <summary>
        /// Returns null when there is no receiver or no file name, which is how absent images end
        /// up as null URLs.
        /// </summary>
        private string? GetImageUrl(DRANOZA.Markets.Products.Receiver? receiver, string fileName)
        {
            if (receiver != null && !string.IsNullOrEmpty(fileName))
            {
                // With Separator '/', BaseImagePath "" and ImagePath "A", joining "Shell" gives
                // "/A/Shell" because the empty first part still adds a separator; the next line
                // gives "/A/Shell.png". With BaseImagePath "img" the join gives "img/A/Shell", so
                // a leading separator is added: "/img/A/Shell.png".
                var relativePath = string.Join(Separator, BaseImagePath, receiver.ImagePath, fileName);
                return relativePath.StartsWith(Separator) ? $"{relativePath}{FileExtension}" : $"{Separator}{relativePath}{FileExtension}";
            }

            return null;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as ProductImageInfo);
        }

        public bool Equals(ProductImageInfo? other)
        {
            // Against null, the lifted comparison of Side with a null EarSide? is false, so the
            // result is false.
            return Side == other?.Side
                && MainImageUrl == other?.MainImageUrl
                && ThumbnailUrl == other?.ThumbnailUrl
                && AttachmentUrl == other?.AttachmentUrl
                && HookTubeUrl == other?.HookTubeUrl
                && TubeSideUrl == other?.TubeSideUrl
                && DisplayCrosOverlay == other?.DisplayCrosOverlay;
        }

        public override int GetHashCode()
        {
            // ThumbnailUrl is left out, but every field hashed is also compared in Equals, so
            // equal instances still hash alike.
            return HashCode.Combine(Side, MainImageUrl, AttachmentUrl, HookTubeUrl, TubeSideUrl, DisplayCrosOverlay);
        }
    }
}
