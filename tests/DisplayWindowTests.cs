/*
 * Checks the grey look-up table of Display. A new table maps each of the 256 grey values to itself
 * and reports no update, and setting contrast and brightness rewrites it, with results clamped to
 * 0 to 255.
 */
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
        // The expected values read as 128 + 10^2 + 26, where brightness 0.1 adds 26 (128 maps to
        // 154). The value 100 lies 28 below the base, so it clamps to 0.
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

        // A contrast past the slider's range is held at 1: 130 becomes 128 + 2^2.
        table.SetContrast(5);
        table.SetBrightness(0);
        Assert.Equal(132, table.ConvertGrey[130]);
    }
}
