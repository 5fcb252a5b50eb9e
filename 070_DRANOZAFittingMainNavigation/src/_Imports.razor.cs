namespace DRANOZA.Fitting.MainNavigation
{
    public partial class _Imports { }
}
