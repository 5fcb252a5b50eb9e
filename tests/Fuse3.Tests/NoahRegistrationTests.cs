using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Noah4RegistrationTool;
using Xunit;

namespace Fuse3.Tests
{
    public class NoahRegistrationTests
    {
        [Fact]
        public void Register_KeepsTheModuleWithItsPathsAndDataTypes()
        {
            var store = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            Environment.SetEnvironmentVariable("NOAH_REGISTRATIONS_FILE", store);
            try
            {
                // As App.OnStartup's command line "/R /P exe /L dll /I 3 /M 79 /N name" sets it up;
                // the view model's commands (DelegateCommand) carry WPF gestures, which don't load
                // here, so their Execute methods are called as the commands call them. (Unregister's
                // error path shows a WPF message box, so its method doesn't load here either.)
                var brand = new BrandInfo { DisplayName = "ThisBrand", ManufacturerId = 79, ManufacturerModuleId = 3, ModuleName = "Talrelio 3" };
                var viewModel = (MainWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel));
                viewModel.SelectedBrand = brand;
                viewModel.ExePath = "/opt/module/fittingmodule.exe";
                viewModel.DllPath = "/opt/module/talrelio.dll";

                Assert.True((bool)Call(viewModel, "CanExecuteRegister"));
                Call(viewModel, "ExecuteRegister");
                var kept = File.ReadAllText(store);
                Assert.Contains("\"ModuleName\":\"Talrelio 3\"", kept);
                Assert.Contains("\"ExePath\":\"/opt/module/fittingmodule.exe\"", kept);
                Assert.Contains("\"DataTypeCode\":131", kept);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NOAH_REGISTRATIONS_FILE", null);
                File.Delete(store);
            }
        }

        private static object Call(MainWindowViewModel viewModel, string method)
        {
            return typeof(MainWindowViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewModel, null);
        }
    }
}
