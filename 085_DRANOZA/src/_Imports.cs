global using DRANOZA.Web.FirmwareUpdate.Views.Components;
global using DRANOZA.Web.FirmwareUpdate.Views.Layouts;
global using Microsoft.AspNetCore.Components;
