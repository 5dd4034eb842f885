using Display;
using Xunit;

public class DisplayWindowTests
{
    [Fact]
    public void LookUpTableFollowsBrightnessAndContrast()
    {
        LookUp table = new LookUp();
        for (int i = 0; i < 256; i++)
        {
            Assert.Equal(i, table.ConvertGrey[i]);
        }
        Assert.False(table.valuesUpdated());

        // Contrast stretches around the base 128, brightness then shifts; results are clamped.
        table.SetContrast(1);
        table.SetBrightness(0.1);
        Assert.True(table.valuesUpdated());
        Assert.Equal(254, table.ConvertGrey[138]);
        Assert.Equal(154, table.ConvertGrey[128]);
        Assert.Equal(0, table.ConvertGrey[100]);

        table.SetContrast(0.5);
        table.SetBrightness(0);
        Assert.Equal(0, table.ConvertGrey[64]);
        Assert.Equal(255, table.ConvertGrey[192]);

        table.SetContrast(0);
        table.SetBrightness(0.5);
        Assert.Equal(128, table.ConvertGrey[0]);
        Assert.Equal(255, table.ConvertGrey[200]);
    }

    [Fact]
    public void LookUpSettingsAreClampedToTheirRanges()
    {
        LookUp table = new LookUp();
        table.SetBrightness(5);
        Assert.Equal(1.0, table.GetBrightness());
        table.SetContrast(-7);
        Assert.Equal(-1.0, table.GetContrast());
        table.SetContrastBase(0);
        Assert.Equal(1, table.GetContrastBase());
        table.SetContrastBase(255);
        Assert.Equal(254, table.GetContrastBase());
    }
}
