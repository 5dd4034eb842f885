using System;
using System.Reflection;
using MotionBlitzWpf;
using Xunit;

public class PeltaLorTests
{
    [Fact]
    public void CameraPluginRegistersAsGigEUnderTheAliasTheHostLooksUp()
    {
        // PluginServices.AddPluginInfo registers a plug-in by these two attributes (its own body
        // shows a message box on failure, so it can't run here): aliases from Configuration split
        // on '|' and lower-cased, the interface type from Description.
        Assembly plugin = typeof(PeltaLor.ROIControlSettings).Assembly;
        string aliases = plugin.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
        string type = plugin.GetCustomAttribute<AssemblyDescriptionAttribute>().Description;

        PluginServices services = new PluginServices();
        foreach (string alias in aliases.Split('|'))
        {
            services._availablePluginsHash.Add(alias.ToLower(), "PeltaLor.dll");
            services._availablePluginsTypeList.Add(type);
        }

        string model = "ValsaRelGE 3GE";
        Assert.True(services.isPluginAvailable(ref model));
        Assert.Equal(PluginServices.PluginType.ONLY_GIGE, services.getPluginType());
    }
}
