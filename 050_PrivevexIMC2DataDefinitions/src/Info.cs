/*
 * Exposes Revision as a const, so each referencing assembly keeps the value it was compiled
 * against.
 */
namespace Privevex.IMC2.DataDefinitions
{
    public static class Info
    {
        public const int Revision = 5;
    }
}
