/*
 * Execute is protected and has an empty body, so calling it does nothing.
 */
namespace DRANOZA.Web.CommonComponents;

public class _Imports
{
    protected void Execute()
    {

    }
}
