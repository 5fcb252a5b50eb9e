// Stand-in for System.Windows.Forms (WinForms, part of the Windows desktop framework, not served off Windows): the
// application's product name and version and its per-user and per-machine data folders, made as WinForms makes them
// (<folder>\<company>\<product>\<version>), from the program's (the entry assembly's) attributes.
using System;
using System.IO;
using System.Reflection;

namespace System.Windows.Forms
{
    public static class Application
    {
        private static Assembly Program => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public static string ProductVersion =>
            Program.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? Program.GetName().Version.ToString();

        public static string ProductName =>
            Program.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? Program.GetName().Name;

        public static string UserAppDataPath => DataPath(Environment.SpecialFolder.ApplicationData);

        public static string CommonAppDataPath => DataPath(Environment.SpecialFolder.CommonApplicationData);

        private static string DataPath(Environment.SpecialFolder folder)
        {
            string name = Program.GetName().Name;
            string company = Program.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            string product = Program.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            string path = Path.Combine(Environment.GetFolderPath(folder), string.IsNullOrEmpty(company) ? name : company,
                string.IsNullOrEmpty(product) ? name : product, ProductVersion);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
