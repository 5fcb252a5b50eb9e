using System.Runtime.CompilerServices;

// The configuration store (CyveZo.Ratatosk.SqlDataPopulator) keeps the resource locations of the resource manager.
[assembly: InternalsVisibleTo("CyveZo.Ratatosk.SqlDataPopulator")]
