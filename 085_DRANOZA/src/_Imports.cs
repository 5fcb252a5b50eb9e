global using DRANOZA.Web.FirmwareUpdate.Views.Components;
global using DRANOZA.Web.FirmwareUpdate.Views;
global using Microsoft.AspNetCore.Components;
