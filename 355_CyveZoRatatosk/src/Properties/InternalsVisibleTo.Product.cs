using System.Runtime.CompilerServices;

// The configuration store, firmware, product and platform assemblies share the helpers of this one
// (ExceptionHelpers, XmlExtensions, the resource manager's locations).
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Configuration")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.StorageLayout")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Fitting")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Coyote6Platform")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.BleRamStrategy")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.I2CCoyote4NvramStrategy4103")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Product")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Product.Environment")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Product.Specialized")]
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Production")]
