/*
 * Global usings for the project's task, component, dependency injection and web namespaces. The
 * _Imports class itself is empty.
 */
global using System.Threading.Tasks;
global using DRANOZA.Web.AccessoryUpdater.Views;
global using Microsoft.AspNetCore.Components;
global using Microsoft.Extensions.DependencyInjection;
global using Microsoft.AspNetCore.Components.Web;
namespace DRANOZA.Web.AccessoryUpdater;

public class _Imports
{

}
