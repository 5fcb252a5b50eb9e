/*
 * Defines the decrypt verb's command-line options and turns the brand argument into a registry
 * path and brand metadata. Brand is tried as a Brand name, then as a BrandConstant, and is
 * otherwise used verbatim as the path. BrandMetadata is then looked up by that path, so every
 * route ends in a registry-path lookup.
 */
using CommandLine;
using CyveZo.XPlatform.Common;
using static System.AppContext;
using static System.Enum;
using static System.IO.Path;
using static CyveZo.XPlatform.Common.BrandMetadataMapper;

namespace DRANOZA.Steganography.Models;

[Verb("decrypt", HelpText = "Decrypt data from an image.")]
public class DecryptOptions
{
    private BrandMetadata? _BrandMetadata;
    private string? _YekRegistry;
    [Option('r', "brand", Required = true, HelpText = "Brand as Brand, BrandConstants, or Registry")]
    public string Brand { get; set; } = default!;
    [Option('b', "bitshift", HelpText = "Bit shift value.")]
    public int BitShift { get; set; } = default;
    [Option('i', "image", HelpText = "Path to the input image.")]
    public string Image { get; set; } = Combine(BaseDirectory, "GN Icon.png");
    [Option('y', "yek", HelpText = "Path to the output yek.")]
    public string Yek { get; set; } = BaseDirectory;
    [Option('d', "database", HelpText = "Path to the output db.")]
    public string Database { get; set; } = BaseDirectory;
    [Option('l', "deleteimage", HelpText = "Should delete image.")]
    public bool? IsDeleteImage { get; set; } = true;
    [Option('c', "createdb", HelpText = "Should create output db.")]
    public bool? IsCreateDb { get; set; }
    [Option("idebug", Default = false, Hidden = true)]
    public bool? IsDebug { get; set; } = false;

    /// <summary>
    /// Both properties cache their result on first read, while the Get methods always recompute and
    /// overwrite the cached field.
    /// </summary>
    public BrandMetadata BrandMetadata => _BrandMetadata ?? GetBrandMetadata();
    public string YekRegistry => _YekRegistry ?? GetYekRegistry();

    public BrandMetadata GetBrandMetadata() => _BrandMetadata = GetBrandMetadataByRegistryPath(YekRegistry);
    public string GetYekRegistry()
    {
        // Enum.TryParse also accepts numeric text, so "2" is read as a Brand value rather than as
        // a registry path.
        if (TryParse<Brand>(Brand, out var brand))
            _YekRegistry = GetBrandMetadataByBrand(brand).RegistryPath;
        else if (TryParse<BrandConstant>(Brand, out var brandConstant))
            _YekRegistry = GetBrandMetadataByBrandConstant(brandConstant).RegistryPath;
        else
            _YekRegistry = Brand;
        return _YekRegistry;
    }
}
