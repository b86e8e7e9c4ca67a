/*
 * Checks two shared BonusTools helpers: the colour-name lookup and the property-change events of a
 * fill-pattern table row.
 */
using System.ComponentModel;
using BonusTools.Shared;

namespace BonusTools.Tests;

public class BonusToolsTests
{
    [Fact]
    public void ColourLookupNeedsAnExactRgbMatch()
    {
        var colours = new List<ColourUtils.ColorName>
        {
            new() { name = "Red", rgb = "#FF0000" },
            new() { name = "Navy", rgb = "#000080" },
        };

        Assert.Equal("Navy", ColourUtils.getColorNameFromRgb(colours, "#000080"));
        // Lower-case hex finds nothing, so the comparison is case-sensitive and a miss returns
        // null.
        Assert.Null(ColourUtils.getColorNameFromRgb(colours, "#ff0000"));
    }

    [Fact]
    public void FillPatternRowRaisesPropertyChangedForEachEditedColumn()
    {
        var row = new FillPatternReference("1", "Solid", "2", "Hatch", "");
        var raised = new List<string?>();
        row.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        row.primaryId = "3";
        row.primary = "Cross";
        row.secondaryId = "4";
        row.secondary = "Dots";
        row.notes = "checked";

        // Each assignment raises one event named after its property, in assignment order.
        Assert.Equal(new[] { "primaryId", "primary", "secondaryId", "secondary", "notes" }, raised);
    }
}
