using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CyveZo.Ratatosk.Fitting")]
