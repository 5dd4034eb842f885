/*
 * Checks the export-format side of PluginInterface. Each ImageType must have a bits-per-pixel
 * value, and loading export plug-ins from a missing folder must clear the shared list.
 */
using PluginInterface;
using Xunit;
using T = PluginInterface.ImageFormats.ImageType;

public class ExportPluginTests
{
    [Fact]
    public void BitsPerPixelCoverEveryFormat()
    {
        // RenviTo writes this value as BitsPerPixel into the .rec header.
        var expected = new (T type, int bpp)[]
        {
            (T.MONO1, 1), (T.GRAY4, 4), (T.GRAY8, 8),
            (T.BAYER_GRBG, 8), (T.BAYER_GBRG, 8), (T.BAYER_RGGB, 8), (T.BAYER_BGGR, 8),
            (T.COLOR_RGB32, 32), (T.MONO12, 16), (T.MONO16, 16),
            (T.MONO12_PACKED, 12), (T.RGB10_PACKED, 32), (T.RGB12, 48), (T.BAYER12, 16),
            (T.BAYER_OVERLAY, 24), (T.RGB24_PLANAR, 24), (T.RGB24_OVERLAY, 24), (T.HSV_OVERLAY, 24),
        };
        // Equal counts tie the table to the enum, so an ImageType with no entry here fails the
        // test.
        Assert.Equal(System.Enum.GetValues<T>().Length, expected.Length);
        foreach (var (type, bpp) in expected)
        {
            ImageFormats format = new ImageFormats();
            format.format = type;
            // Pairing the type with the value makes a failure name the format whose bit count
            // differs.
            Assert.Equal((type, bpp), (type, format.getBitsPerPixel()));
        }
    }

    [Fact]
    public void FindPluginsOnAMissingFolderLeavesNoExportFormats()
    {
        // The main window loads the export plug-ins from ExportPlugins/ at start.
        ExportPluginServices.availableExportPlugins.Add(new PluginInterface.Types.ExportPlugin());
        // The list is static, so an entry is added first; this shows that FindPlugins empties it
        // rather than merely finding it empty.
        ExportPluginServices.FindPlugins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()));
        Assert.Empty(ExportPluginServices.availableExportPlugins);
    }
}
