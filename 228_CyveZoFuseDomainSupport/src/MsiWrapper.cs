using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// Interop class for interacting with msi.dll
    /// <remarks>
    /// Most functions in msi.dll are unmanaged Win Installer CALL functions that work with InstallPatch objects.  
    /// </remarks>
    /// </summary>
    public class MsiWrapper
    {
        /// <summary>
        /// Install context flags for MsiGetPatchInfoEx; values are bit flags and may be combined.
        /// </summary>
        public const int MSIINSTALLCONTEXT_USERMANAGED = 1;
        public const int MSIINSTALLCONTEXT_USERUNMANAGED = 2;
        public const int MSIINSTALLCONTEXT_MACHINE = 4;

        /// <summary>
        /// Enumerates the set of patches of a product published.
        /// <param name="product">specifies the product or product code for which the patches are enumerated. </param>
        /// <param name="patchIndex">Index into the set of patches of this product being returned</param>
        /// <param name="patchGUID">patch for the enumeration, must be at least 39 characters</param>
        /// <param name="transformBuf">transform buffer, must be at least 39 characters</param>
        /// <param name="lenTransforms">length of the enumerated product transform list. This can be passed as NULL if only the patch package GUID is required.</param>
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiEnumPatches(string product, int patchIndex, StringBuilder patchGUID, StringBuilder transformBuf, ref int lenTransforms);

        /// <summary>
        /// Retrieves information about an installed patch associated with a specific product or user.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetPatchInfoEx(string patch, string product, string userSid, int context, string property, [Out] StringBuilder patchInfo, ref int len);

        /// <summary>
        /// Gets product information for published products.
        /// <param name="productCode">specifies the product code of the product for which the product information is requested</param>
        /// <param name="property">properties of the product about which to retrive information</param>
        /// <param name="info">string buffer that is the return value of the method</param>
        /// <param name="len">The length of the retrieved string, not including the null-terminating character.  See link here for more details on string length
        /// http://msdn.microsoft.com/en-us/library/sfe0hsss(vs.71).aspx
        /// </param>
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetProductInfo(string productCode, string property, [Out] StringBuilder info, ref int len);
    }
}
