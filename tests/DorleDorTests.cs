using System.IO;
using MotionBlitzWpf;
using Xunit;
using T = MotionBlitzWpf.PluginServices.PluginType;

public class DorleDorTests
{
    [Fact]
    public void PluginTypeIsSingleOnlyWhenTheOtherCountsAreZero()
    {
        var cases = new (string[] types, T expected)[]
        {
            (new[] { "CL", "CL" }, T.ONLY_CL),
            (new[] { "GIGE" }, T.ONLY_GIGE),
            (new[] { "CoaXPress" }, T.ONLY_COAXPRESS),
            (new[] { "CL", "GIGE" }, T.MIXED),
            (new[] { "Other", "GIGE" }, T.ONLY_GIGE),
            (new[] { "gige" }, T.MIXED),
            (new string[0], T.MIXED),
        };
        foreach (var (types, expected) in cases)
        {
            PluginServices services = new PluginServices();
            services._availablePluginsTypeList.AddRange(types);
            Assert.Equal((string.Join(",", types), expected), (string.Join(",", types), services.getPluginType()));
        }
    }

    [Fact]
    public void PluginAliasesAreFoundLowerCasedAndValsaRelGEModelsShortened()
    {
        PluginServices services = new PluginServices();
        services._availablePluginsHash.Add("valsarelge", "a.dll");
        services._availablePluginsHash.Add("valsarel cl", "b.dll");

        string gige = "ValsaRelGE 1234";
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
        services._availablePluginsTypeList.Add("GIGE");

        Assert.Equal(-1, services.FindPlugins(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        Assert.Empty(services._availablePluginsHash);
        Assert.Empty(services._availablePluginsTypeList);
    }

    [Fact]
    public void ConnectingCreatesNoInstanceForAnUnknownOrUnloadablePluginOrPastFiveDevices()
    {
        // MBControl.connectCamera stops with a message on any non-zero result.
        PluginServices services = new PluginServices();
        Assert.Equal(-2, services.createPluginInstance(0, "ValsaRelGE"));

        services._availablePluginsHash.Add("valsarelge", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dll"));
        Assert.Equal(-3, services.createPluginInstance(0, "ValsaRelGE"));
        Assert.Null(services.getPluginFromID(0));
        Assert.Equal(-1, services.deletePluginInstance(0));

        for (int i = 1; i <= 5; i++)
            services._instantiatedPluginsHash.Add(i, null);
        Assert.Equal(-1, services.createPluginInstance(0, "ValsaRelGE"));
    }
}
