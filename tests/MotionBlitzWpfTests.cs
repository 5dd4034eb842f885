/*
 * Tests SequenceParser over the range 0 to 100, which turns typed selection text into a flat list
 * of start and end pairs.
 */
using System.Collections.Generic;
using MotionBlitzWpf;
using Xunit;

public class MotionBlitzWpfTests
{
    [Fact]
    public void ExportSelectionTextBecomesClampedMergedSortedStartEndPairs()
    {
        // SaveWindow.applySelectedImages parses the typed selection into the export list.
        var cases = new (string text, string expected)[]
        {
            ("1-5, 10, 20-", "1,5,10,10,20,100"),
            ("-50", "0,50"),
            ("*", "0,100"),
            ("90-200", "90,100"),
            ("5-3", ""),
            ("3-5-7", "3,7"),
            ("1\r\n2\n3;", "1,1,2,2,3,3"),
            ("30-40;1-10,,5-20", "1,20,30,40"),
            ("\n5", "5,5"),
        };
        // Open ends take the range bounds and reversed ranges are dropped, while "3-5-7" keeps its
        // outer numbers. Commas, semicolons and line breaks all separate entries, and overlapping
        // pairs merge after sorting, so 1-10 and 5-20 become 1,20.
        foreach (var (text, expected) in cases)
        {
            SequenceParser parser = new SequenceParser(0, 100);
            parser.Parse(text);
            Assert.Equal((text, expected), (text, string.Join(",", parser.Sequences)));
        }
    }

    [Fact]
    public void EmptyTextKeepsThePreviousSelection()
    {
        SequenceParser parser = new SequenceParser(0, 100);
        parser.Parse("4-8");
        // An empty parse leaves Sequences as the previous call set it.
        parser.Parse("");
        Assert.Equal(new List<long> { 4, 8 }, parser.Sequences);
    }
}
