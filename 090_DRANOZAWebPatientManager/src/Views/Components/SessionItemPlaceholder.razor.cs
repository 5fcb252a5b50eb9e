using Microsoft.AspNetCore.Components;

namespace DRANOZA.Web.PatientManager.Views.Components;

public partial class SessionItemPlaceholder : ComponentBase
{
    
}
