/*
 * Finds export plugins by scanning a directory for .dll files, loading each one and creating an
 * instance of every public non-abstract type that implements IExportPlugin. Each instance is
 * initialized and kept in the shared static availableExportPlugins list until ClosePlugins
 * disposes it.
 */
using System;
using System.Windows;
using System.Reflection;
using System.IO;


namespace PluginInterface
{
    public static class ExportPluginServices
    {
        // Fields
        public static Types.ExportPlugins availableExportPlugins = new Types.ExportPlugins();

        // Methods
        public static void FindPlugins(string Path)
        {
            // The list is cleared before scanning, so a rescan replaces earlier results, and a
            // missing directory leaves the list empty.
            availableExportPlugins.Clear();
            if (Directory.Exists(Path))
            {
                // Only files directly inside the directory are checked, and the extension match is
                // case-sensitive, so a file ending in .DLL is skipped.
                foreach (string str in Directory.GetFiles(Path))
                {
                    FileInfo info = new FileInfo(str);
                    if (info.Extension.Equals(".dll"))
                    {
                        AddPlugin(str);
                    }
                }
            }
        }

        public static void ClosePlugins()
        {
            foreach (Types.ExportPlugin plugin in availableExportPlugins)
            {
                if(plugin.Instance != null)
                {
                    plugin.Instance.Dispose();
                    plugin.Instance = null;
                }
            }
            availableExportPlugins.Clear();
        }

        public static void AddPlugin(string FileName)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(FileName);
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsPublic && !type.IsAbstract)
                    {
                        // The interface is found by its full name with case ignored, and one
                        // assembly can add several plugins.
                        Type interfaceType = type.GetInterface("PluginInterface.IExportPlugin", true);
                        if (interfaceType != null)
                        {
                            Types.ExportPlugin plugin;
                            plugin = new Types.ExportPlugin();
                            plugin.AssemblyPath = FileName;
                            plugin.Instance = (IExportPlugin)Activator.CreateInstance(assembly.GetType(type.ToString()));
                            // Initialize runs before the plugin is added, so a plugin that throws
                            // here never enters the list.
                            plugin.Instance.Initialize();
                            availableExportPlugins.Add(plugin);
                            plugin = null;
                        }
                        interfaceType = null;
                    }
                }
                assembly = null;
            }
            catch
            {
                // An error box appears once per file if it fails to load, its types can't be read,
                // or a plugin can't be created or initialized; plugins from that file added before
                // the failure stay in the list.
                MessageBox.Show("Dll load error:\n" + FileName, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
namespace PluginInterface.Types
{
    /// <summary>
    /// Pairs a loaded plugin instance with the path of the assembly it came from.
    /// </summary>
    public class ExportPlugin
    {
        // Fields
        private string myAssemblyPath = "";
        private IExportPlugin myInstance;

        // Properties
        public IExportPlugin Instance
        {
            get
            {
                return this.myInstance;
            }
            set
            {
                this.myInstance = value;
            }
        }

        public string AssemblyPath
        {
            get
            {
                return this.myAssemblyPath;
            }
            set
            {
                this.myAssemblyPath = value;
            }
        }
    }
}
