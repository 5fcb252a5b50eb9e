/*
 * Validator callback for one typed argument; it is contravariant in T and returns nothing.
 */
namespace CyveZo.Ratatosk.Product
{
    internal delegate void PropertyValidatorDelegate<in T>(T arg);
}
