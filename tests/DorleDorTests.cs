/*
 * Tests PluginServices through its two plug-in tables. Aliases are matched against lower-cased
 * keys, a missing folder empties the available table, and creating an instance returns a distinct
 * negative code for each refusal.
 */
using System.IO;
using MotionBlitzWpf;
using Xunit;

public class DorleDorTests
{
    [Fact]
    public void PluginAliasesAreFoundLowerCasedAndValsaRelGEModelsShortened()
    {
        PluginServices services = new PluginServices();
        services._availablePluginsHash.Add("valsarelge", "a.dll");
        services._availablePluginsHash.Add("valsarel cl", "b.dll");

        string gige = "ValsaRelGE 1234";
        // A model name that starts with ValsaRelGE is shortened in place to the alias, while the
        // CL name keeps its spelling; both match the lower-cased keys.
        Assert.True(services.isPluginAvailable(ref gige));
        Assert.Equal("ValsaRelGE", gige);

        string cl = "ValsaRel CL";
        Assert.True(services.isPluginAvailable(ref cl));
        Assert.Equal("ValsaRel CL", cl);

        string other = "Other";
        Assert.False(services.isPluginAvailable(ref other));
    }

    [Fact]
    public void FindPluginsOnAMissingFolderLeavesNoPlugins()
    {
        PluginServices services = new PluginServices();
        services._availablePluginsHash.Add("valsarelge", "a.dll");

        Assert.Equal(-1, services.FindPlugins(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        Assert.Empty(services._availablePluginsHash);
    }

    [Fact]
    public void ConnectingCreatesNoInstanceForAnUnknownOrUnloadablePluginOrPastFiveDevices()
    {
        // MBControl.connectCamera stops with a message on any non-zero result.
        PluginServices services = new PluginServices();
        // The test expects -2 when no alias is registered, -3 when the registered file can't be
        // loaded, and -1 once five instances exist.
        Assert.Equal(-2, services.createPluginInstance(0, "ValsaRelGE"));

        services._availablePluginsHash.Add("valsarelge", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dll"));
        Assert.Equal(-3, services.createPluginInstance(0, "ValsaRelGE"));

        // With five entries in the instance table, the limit's -1 wins over the load failure's -3,
        // although the path is still unloadable.
        for (int i = 1; i <= 5; i++)
            services._instantiatedPluginsHash.Add(i, null);
        Assert.Equal(-1, services.createPluginInstance(0, "ValsaRelGE"));
    }
}
