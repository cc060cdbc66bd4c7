// Stand-in for the module catalog of Prism 2 / Composite Application Library
// (Microsoft.Practices.Composite.dll), not served by NuGet. Only what the callers use: a catalog
// read from the <modules> section of the program's configuration file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>
    /// A module: its Initialize runs once when the bootstrapper initializes the modules.
    /// </summary>
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>
    /// Where a module comes from: the assembly file and the type that implements IModule.
    /// </summary>
    public class ModuleInfo
    {
        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public string Ref { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
    }

    /// <summary>
    /// Reads &lt;modules&gt;&lt;module assemblyFile="..." moduleType="..." moduleName="..."/&gt;
    /// from the configuration file of the running program; no section means no modules.
    /// </summary>
    public class ConfigurationModuleCatalog : IModuleCatalog
    {
        private List<ModuleInfo> _Modules;

        public IEnumerable<ModuleInfo> Modules
        {
            get
            {
                if (_Modules == null)
                {
                    _Modules = Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                }
                return _Modules;
            }
        }

        private static List<ModuleInfo> Load(string configurationFile)
        {
            var modules = new List<ModuleInfo>();
            if (string.IsNullOrEmpty(configurationFile) || !File.Exists(configurationFile))
            {
                return modules;
            }

            XElement section = XDocument.Load(configurationFile).Root.Element("modules");
            if (section == null)
            {
                return modules;
            }

            // Dependencies and startupLoaded are not read, so every module is initialized in file
            // order; Prism sorts modules by dependency and can defer loading them.
            foreach (XElement module in section.Elements("module"))
            {
                modules.Add(new ModuleInfo
                {
                    ModuleName = (string)module.Attribute("moduleName"),
                    ModuleType = (string)module.Attribute("moduleType"),
                    Ref = (string)module.Attribute("assemblyFile")
                });
            }
            return modules;
        }
    }
}
