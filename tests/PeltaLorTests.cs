using System.Reflection;
using Xunit;

public class PeltaLorTests
{
    [Fact]
    public void CameraPluginRegistersUnderTheAliasTheHostLooksUp()
    {
        // PluginServices.AddPluginInfo registers a plug-in under each '|'-separated alias of its
        // Configuration attribute; it loads the plug-in's WPF types, so it can't run here.
        // isPluginAvailable maps every "ValsaRelGE..." model name to the alias "ValsaRelGE".
        Assembly plugin = typeof(PeltaLor.ROIControlSettings).Assembly;
        Assert.Contains("ValsaRelGE", plugin.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration.Split('|'));
    }
}
