// Stand-in for the Noah 4 office system's module registration API (a host program's library): the
// registrations it is given are kept, one JSON record a module, in $NOAH_REGISTRATIONS_FILE
// (default $HOME/.noah/registrations.json), in place of the office system's own module list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The exit codes a registration tool gives the office system's installer.
    /// </summary>
    public enum NoahRegistrationResult
    {
        Success = 0,
        Faliure = 1
    }

    /// <summary>
    /// Registers and removes fitting modules in the office system's module list.
    /// </summary>
    public class Registration : IDisposable
    {
        /// <summary>
        /// A data type (code and format) a module makes or shows.
        /// </summary>
        public class DataType
        {
            public short DataTypeCode { get; set; }
            public short DataFmtStd { get; set; }
        }

        /// <summary>
        /// One module's registration.
        /// </summary>
        public class RegistrationData : IDisposable
        {
            public string ModuleName { get; set; }
            public int ManufacturerId { get; set; }
            public int ManufacturerModuleId { get; set; }
            public int ModuleCategory { get; set; }
            public string ModuleAlias { get; set; }
            public string ExePath { get; set; }
            public string ButtonDLLPath { get; set; }
            public bool Show { get; set; }
            public List<string> Protocols { get; set; }
            public string IMCServer { get; set; }
            public string UninstallCmd { get; set; }
            public List<DataType> ActionMake { get; set; }
            public List<DataType> ActionShow { get; set; }

            public void Dispose()
            {
            }
        }

        private static string StoreFile => Environment.GetEnvironmentVariable("NOAH_REGISTRATIONS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".noah", "registrations.json");

        /// <summary>
        /// Adds the module, replacing an earlier registration of the same manufacturer and module id.
        /// </summary>
        public void RegisterModule(RegistrationData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            var modules = Load().Where(m => !(m.ManufacturerId == data.ManufacturerId && m.ManufacturerModuleId == data.ManufacturerModuleId)).ToList();
            modules.Add(data);
            Save(modules);
        }

        /// <summary>
        /// Removes the module; one that is not registered is an error.
        /// </summary>
        public void UnRegisterModule(int manufacturerId, int manufacturerModuleId)
        {
            var modules = Load();
            if (modules.RemoveAll(m => m.ManufacturerId == manufacturerId && m.ManufacturerModuleId == manufacturerModuleId) == 0)
            {
                throw new InvalidOperationException($"Module {manufacturerModuleId} of manufacturer {manufacturerId} is not registered.");
            }
            Save(modules);
        }

        public void Dispose()
        {
        }

        private static List<RegistrationData> Load()
        {
            return File.Exists(StoreFile) ? JsonSerializer.Deserialize<List<RegistrationData>>(File.ReadAllText(StoreFile)) : new List<RegistrationData>();
        }

        private static void Save(List<RegistrationData> modules)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            File.WriteAllText(StoreFile, JsonSerializer.Serialize(modules));
        }
    }
}
