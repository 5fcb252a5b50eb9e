/*
 * Outcomes of checking a device name: no error, or a minimum or maximum limit broken.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public enum DeviceNameValidationErrors
    {
        None,
        Minimum,
        Maximum
    }
}
