using System.Collections.Generic;
using MotionBlitzWpf;
using Xunit;

public class MotionBlitzWpfTests
{
    private static List<long> Parse(string text)
    {
        SequenceParser parser = new SequenceParser(0, 100);
        parser.Parse(text);
        return parser.Sequences;
    }

    [Fact]
    public void ExportSelectionTextBecomesStartEndPairs()
    {
        // SaveWindow.applySelectedImages parses the typed selection into the export list.
        Assert.Equal(new List<long> { 1, 5, 10, 10, 20, 100 }, Parse("1-5, 10, 20-"));
    }

    [Fact]
    public void OpenEndsAndStarTakeTheLimitsOutOfRangeIsClampedAndReversedRangesDropped()
    {
        Assert.Equal(new List<long> { 0, 50 }, Parse("-50"));
        Assert.Equal(new List<long> { 0, 100 }, Parse("*"));
        Assert.Equal(new List<long> { 90, 100 }, Parse("90-200"));
        Assert.Empty(Parse("5-3"));
        Assert.Equal(new List<long> { 3, 7 }, Parse("3-5-7"));
    }

    [Fact]
    public void LinesAndSemicolonsSeparateOverlapsMergeAndRangesAreSorted()
    {
        Assert.Equal(new List<long> { 1, 1, 2, 2, 3, 3 }, Parse("1\r\n2\n3;"));
        Assert.Equal(new List<long> { 1, 20, 30, 40 }, Parse("30-40;1-10,,5-20"));
    }

    [Fact]
    public void EmptyTextKeepsThePreviousSelection()
    {
        SequenceParser parser = new SequenceParser(0, 100);
        parser.Parse("4-8");
        parser.Parse("");
        Assert.Equal(new List<long> { 4, 8 }, parser.Sequences);
    }
}
