/*
 * Public enumeration offering two modes, named HL and DBSPL, for chart support code.
 */
namespace CyveZo.Fuse2.Controls.Chart.Support
{
    public enum TSGMode
    {
        HL,
        DBSPL
    };
}
