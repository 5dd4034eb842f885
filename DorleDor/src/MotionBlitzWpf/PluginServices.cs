/*
 * Discovers camera plugin assemblies in a directory, records each under its aliases, and later
 * creates and tracks live plugin instances under a caller-chosen global ID. FindPlugins must run
 * first: it fills _availablePluginsHash (lowercased alias to assembly path) and, in step,
 * _availablePluginsTypeList with the assembly description for each newly added alias.
 * isPluginAvailable and getPluginType read those collections. createPluginInstance reloads the
 * stored assembly and keeps instances in _instantiatedPluginsHash, from which the delete methods
 * dispose and remove them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Reflection;

using PluginInterface;
using MotionBlitzWpf.Types;



namespace MotionBlitzWpf
{
    public class PluginServices
    {
        /// <summary>
        /// Keys are lowercased aliases; values are the full path of the DLL that first claimed the
        /// alias.
        /// </summary>
        public Hashtable _availablePluginsHash = new Hashtable();
        /// <summary>
        /// Holds one entry per alias added, not per assembly, so a plugin with three aliases is
        /// counted three times by getPluginType.
        /// </summary>
        public List<string> _availablePluginsTypeList = new List<string>();

        /// <summary>
        /// Maps global ID (int) to AvailablePlugin; createPluginInstance caps it at five entries.
        /// </summary>
        public Hashtable _instantiatedPluginsHash = new Hashtable();

         public enum PluginType
        {
            ONLY_CL         = 0, 
            ONLY_GIGE       = 1, 
            ONLY_COAXPRESS  = 2, 
            MIXED           = 3
        }

        public PluginServices()
        {

        }

        public int FindPlugins(string Path)
        {
            // Clearing first means the collections reflect only the latest scan, and an earlier
            // scan's aliases disappear even if this path does not exist.
            _availablePluginsHash.Clear();
            _availablePluginsTypeList.Clear();

            // Make sure the given path is a directory
            if (Directory.Exists(Path) == false)
            {
                return -1;
            }

            // For each DLL found in Directory
            foreach (string dllFile in Directory.GetFiles(Path))
            {
                // Add information about the plugin
                FileInfo info = new FileInfo(dllFile);
                // The extension comparison is case-sensitive, so a file ending in ".DLL" is not
                // examined.
                if (info.Extension.Equals(".dll")) AddPluginInfo(dllFile);
            }
            return 0;
        }

        /// <summary>
        /// The name is passed by ref because any "ValsaRelGE..." name is rewritten to "ValsaRelGE", and
        /// the caller then sees the shortened name.
        /// </summary>
        public bool isPluginAvailable(ref string name)
        {
            if (name.StartsWith("ValsaRelGE"))
            {
                name = "ValsaRelGE";
            }
            // Keys were stored lowercased, so lowering the name here matches any casing of an
            // alias.
            return _availablePluginsHash.ContainsKey(name.ToLower());
        }

        public PluginType getPluginType()
        {
            int CLPlugins = 0;
            int GIGEPlugins = 0;
            int CoaxPressPlugins = 0;

            // Only the exact descriptions "CL", "GIGE" and "CoaXPress" are counted; any other
            // description is ignored.
            for (int i = 0; i < _availablePluginsTypeList.Count;i++ )
            {
                if (_availablePluginsTypeList[i] == "CL")
                {
                    CLPlugins++;
                }
                else if (_availablePluginsTypeList[i] == "GIGE")
                {
                    GIGEPlugins++;
                }
                else if (_availablePluginsTypeList[i] == "CoaXPress")
                {
                    CoaxPressPlugins++;
                }
            }

            if (CLPlugins > 0 &&                     GIGEPlugins == 0 &&                     CoaxPressPlugins == 0) return PluginType.ONLY_CL;
            if (GIGEPlugins > 0 &&                      CLPlugins == 0 &&                       CoaxPressPlugins == 0) return PluginType.ONLY_GIGE;
            if (CoaxPressPlugins > 0 &&                 GIGEPlugins == 0 &&                     CLPlugins == 0) return PluginType.ONLY_COAXPRESS;
            // Reached for mixed types, but also when the list is empty or holds only unrecognised
            // descriptions, since every count then stays zero.
            return PluginType.MIXED;            
            
        }

        // Registers the aliases and type of a plugin assembly
        private void AddPluginInfo(string filename)
        {
            try
            {
                Assembly pluginAssambly = Assembly.LoadFrom(filename);

                // Get types in the Plugin assembly, take only those which
                // can be converted to ICameraPlugin type, public and not abstract
                foreach (Type pluginType in pluginAssambly.GetTypes())
                {
                    if (pluginType.IsPublic && !pluginType.IsAbstract)
                    {
                        Type typeInterface = pluginType.GetInterface("PluginInterface.ICameraPlugin", true);
                        if (typeInterface != null)
                        {

                            AssemblyConfigurationAttribute configurationAttribute = (AssemblyConfigurationAttribute)AssemblyConfigurationAttribute.GetCustomAttribute(pluginAssambly, typeof(AssemblyConfigurationAttribute));
                            AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)AssemblyDescriptionAttribute.GetCustomAttribute(pluginAssambly, typeof(AssemblyDescriptionAttribute));
                            char[] delimiters = new char[] { '|' };
                            // The assembly's configuration attribute carries the aliases separated
                            // by '|'; a missing attribute makes this throw and lands in the catch
                            // below.
                            String[] aliases = configurationAttribute.Configuration.Split(delimiters);
                            for (int i = 0; i < aliases.Length; i++)
                            {
                                // On a duplicate alias the first file scanned keeps it, and no
                                // type entry is added for the later one.
                                if (!_availablePluginsHash.Contains(aliases[i].ToLower()))
                                {
                                    // Save the name and path so we can create it later
                                    _availablePluginsHash.Add(aliases[i].ToLower(), filename);
                                    // Add the type
                                    _availablePluginsTypeList.Add(descriptionAttribute.Description);
                                }
                            }

                        }
                        typeInterface = null;
                    }
                }
                pluginAssambly = null;
            }
            catch
            {
                // Any load or reflection error skips the file with a message box; aliases added
                // before the error stay registered.
                MessageBox.Show("Can't load plugin " + filename, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns 0 on success, -1 when five instances already exist, -2 for an unknown alias
        /// (matched case-insensitively) and -3 when loading or instantiating throws.
        /// </summary>
        public int createPluginInstance(int globalID,string plugin)
        {
            // we can create at most 5 devices
            if (_instantiatedPluginsHash.Count > 4)
            {
                return -1;
            }

            if (_availablePluginsHash == null || !_availablePluginsHash.ContainsKey(plugin.ToLower())) return -2;

            try
            {
                Assembly pluginAssambly = Assembly.LoadFrom(_availablePluginsHash[plugin.ToLower()].ToString());

                // Get types in the Plugin assembly, take only those which
                // can be converted to ICameraPlugin type, public and not abstract
                foreach (Type pluginType in pluginAssambly.GetTypes())
                {
                    if (pluginType.IsPublic && !pluginType.IsAbstract)
                    {
                        Type typeInterface = pluginType.GetInterface("PluginInterface.ICameraPlugin", true);
                        if (typeInterface != null)
                        {
                            // Save the instance under its device id
                            AvailablePlugin newPlugin = new AvailablePlugin();
                            newPlugin.AssemblyPath = _availablePluginsHash[plugin.ToLower()].ToString();
                            // setPluginID runs before the instance is stored; a globalID already
                            // in the table makes Hashtable.Add throw, which returns -3.
                            newPlugin.Instance = (ICameraPlugin)Activator.CreateInstance(pluginAssambly.GetType(pluginType.ToString()));
                            newPlugin.Instance.setPluginID(globalID);
                            _instantiatedPluginsHash.Add(globalID, newPlugin);
                            newPlugin = null;
                        }
                        typeInterface = null;
                    }
                }
                pluginAssambly = null;
                return 0;
            }
            catch (Exception)
            {
                return -3;
            }
        }


        public int deletePluginInstance(int globalID)
        {
                // Disposes the instance before removing it; returns -1 for an ID that was never
                // created or was already deleted.
                if (_instantiatedPluginsHash != null  && _instantiatedPluginsHash.ContainsKey(globalID))
                {
                    ((AvailablePlugin)_instantiatedPluginsHash[globalID]).Instance.Dispose();
                    _instantiatedPluginsHash.Remove(globalID);
                    return 0;
                }
                return -1;
        }

        public void deleteAllPluginInstances()
        {
                // Entries with a null Instance skip Dispose but are still removed by the Clear
                // below.
                foreach (int globalID in _instantiatedPluginsHash.Keys)
                {
                    if (((AvailablePlugin)_instantiatedPluginsHash[globalID]).Instance != null) ((AvailablePlugin)_instantiatedPluginsHash[globalID]).Instance.Dispose();
                }
                _instantiatedPluginsHash.Clear();           
        }


        /// <summary>
        /// Returns null for an unknown ID, so callers must check before use.
        /// </summary>
        public ICameraPlugin getPluginFromID(int globalID)
        {
            if (_instantiatedPluginsHash != null && _instantiatedPluginsHash.ContainsKey(globalID))
            {
                    return ((AvailablePlugin)_instantiatedPluginsHash[globalID]).Instance;
            }
            return null;
        }
    }
}
