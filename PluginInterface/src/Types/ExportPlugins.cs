/*
 * Stores export plugins in a non-generic list and looks them up by index or by the type string
 * their instances report.
 */
namespace PluginInterface.Types
{
    public class ExportPlugins : System.Collections.CollectionBase
    {
        public void Add(ExportPlugin pluginToAdd)
        {
            List.Add(pluginToAdd);
        }

        public void Remove(ExportPlugin pluginToRemove)
        {
            List.Remove(pluginToRemove);
        }

        public ExportPlugin getAt(int position)
        {
            // Out-of-range positions yield null rather than an exception.
            if (position < 0 || position >= List.Count)
                return null;

            return (ExportPlugin)List[position];
        }

        public int getPosition(string type)
        {
            for (int i = 0; i < this.List.Count; i++)
            {
                // The first match wins; -1 means no plugin reports that type.
                if (((ExportPlugin)List[i]).Instance.getPluginType() == type)
                    return i;
            }
            return -1;
        }
    }
}
