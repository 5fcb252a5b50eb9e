/*
 * Lists the detail panels that can be shown, with None as the zero default.
 */
namespace DRANOZA.Web.PatientManager.Models
{
    public enum DetailView
    {
        None = 0,
        Sessions = 1,
        Audiogram = 2
    }
}
