using PluginInterface;

namespace MotionBlitzWpf.Types
{
    /// <summary>
    /// A created camera plugin instance and the assembly it came from, as PluginServices keeps them.
    /// </summary>
    public class AvailablePlugin
    {
        // Fields
        private string myAssemblyPath = "";
        private ICameraPlugin myInstance;

        // Properties
        public ICameraPlugin Instance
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
