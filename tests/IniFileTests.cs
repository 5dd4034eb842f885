using System.IO;
using IniHelper;
using Xunit;

public class IniFileTests
{
    [Fact]
    public void WrittenValuesReadBackAndMissingOnesAreEmpty()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exp");
        IniFile ini = new IniFile(file);
        Assert.Equal("", ini.IniReadValue("EXPORTINFO", "Name"));

        ini.IniWriteValue("EXPORTINFO", "Name", "shot");
        ini.IniWriteValue("CAMERA", "Framerate", "1000");
        ini.IniWriteValue("EXPORTINFO", "Mode", "Single");
        ini.IniWriteValue("EXPORTINFO", "Name", "shot2");

        IniFile again = new IniFile(file);
        Assert.Equal("shot2", again.IniReadValue("EXPORTINFO", "Name"));
        Assert.Equal("Single", again.IniReadValue("exportinfo", "mode"));
        Assert.Equal("1000", again.IniReadValue("CAMERA", "Framerate"));
        Assert.Equal("", again.IniReadValue("CAMERA", "Name"));
        Assert.Equal("", again.IniReadValue("COMMENT", "Comment"));
        File.Delete(file);
    }
}
