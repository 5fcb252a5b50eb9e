/*
 * Validator callback that takes any number of untyped arguments and returns nothing.
 */
namespace CyveZo.Ratatosk.Product
{
    internal delegate void ContextfulPropertyValidator(params object[] args);
}
