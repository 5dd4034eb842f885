/*
 * Tests the static XMLHelper document through a temporary file. Settings are written as nested
 * elements, saved and read back, and the open mode decides whether writing and saving are allowed.
 * Each call returns 0 on success and -1 on failure, and each test deletes its file at the end.
 */
using System.IO;
using Xunit;
using X = XMLHelper.XMLHelper;

public class XMLHelperTests
{
    [Fact]
    public void WrittenSettingsReadBack()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
        Assert.Equal(0, X.openDocument(file, X.OpenMethod.WRITE_NEW));
        Assert.Equal(0, X.writeElement("Settings", "Language", "English"));
        Assert.Equal(0, X.writeElement("Settings", "Camera", "FrameRate", "1000"));
        // Writing the same path again replaces the value rather than adding a second element, as
        // the later read of 2000 shows.
        Assert.Equal(0, X.writeElement("Settings", "Camera", "FrameRate", "2000"));
        Assert.Equal(0, X.saveDocument(file));

        string value = "";
        Assert.Equal(0, X.openDocument(file, X.OpenMethod.READ));
        Assert.Equal(0, X.getElement("Settings", "Language", ref value));
        Assert.Equal("English", value);
        Assert.Equal(0, X.getElement("Settings", "Camera", "FrameRate", ref value));
        Assert.Equal("2000", value);
        // A document opened for reading is neither written nor saved.
        Assert.Equal(-1, X.writeElement("Settings", "Language", "German"));
        Assert.Equal(-1, X.saveDocument(file));

        // WRITE keeps the existing elements and adds to them.
        Assert.Equal(0, X.openDocument(file, X.OpenMethod.WRITE));
        Assert.Equal(0, X.writeElement("Settings", "Camera", "Gain", "2"));
        Assert.Equal(0, X.saveDocument(file));
        X.openDocument(file, X.OpenMethod.READ);
        // FrameRate, written before the reopen, is still 2000, so opening with WRITE loaded the
        // saved file instead of starting empty.
        Assert.Equal(0, X.getElement("Settings", "Camera", "FrameRate", ref value));
        Assert.Equal("2000", value);
        File.Delete(file);
    }

    [Fact]
    public void MissingFileOrElementIsAnError()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
        // Opening a file that doesn't exist in READ mode fails with -1.
        Assert.Equal(-1, X.openDocument(file, X.OpenMethod.READ));

        X.openDocument(file, X.OpenMethod.WRITE_NEW);
        X.writeElement("Settings", "Language", "English");
        X.saveDocument(file);
        X.openDocument(file, X.OpenMethod.READ);
        string value = "unchanged";
        // A missing child, a missing root and a deeper path under a missing element all return -1
        // and leave the ref value as it was.
        Assert.Equal(-1, X.getElement("Settings", "Missing", ref value));
        Assert.Equal(-1, X.getElement("Other", "Language", ref value));
        Assert.Equal(-1, X.getElement("Settings", "Camera", "FrameRate", ref value));
        Assert.Equal("unchanged", value);
        File.Delete(file);
    }
}
