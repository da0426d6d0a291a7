/*
 * Tests the drawing tools: DrawingCatalog lists and groups kinds and gives each new drawing its
 * starting look, DrawingMeasure turns two chart points into readable differences, and
 * DrawingTemplateBook keeps named looks per kind plus one default.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Tests.Core;

public class DrawingTests
{
    [Fact]
    public void The_catalog_offers_groups_and_starts_each_tool_with_its_look()
    {
        // GhostFeed is one of the 102 kinds but is not in Offered.
        Assert.Equal(102, DrawingCatalog.All.Count());
        Assert.DoesNotContain(DrawingKind.GhostFeed, DrawingCatalog.Offered);
        // Offer splits a group into basic and specific tools, each in a fixed order.
        var (basic, specific) = DrawingCatalog.Offer("Lines");
        Assert.Equal([DrawingKind.TrendLine, DrawingKind.HorizontalLine, DrawingKind.VerticalLine, DrawingKind.Ray, DrawingKind.HorizontalRay], basic);
        Assert.Equal([DrawingKind.InfoLine, DrawingKind.ExtendedLine, DrawingKind.TrendByAngle, DrawingKind.CrossLine], specific);
        Assert.Equal(DrawingKind.Icon, DrawingCatalog.FirstOffered("Icons"));

        var position = DrawingCatalog.New(DrawingKind.LongPosition, false);
        Assert.Equal((3, 3, "#26A65B"), (position.PointCount, position.AnchorCount, position.Color));
        // The bool passed to New changes TrendLine's color to #1B1F24, and the anchor count stays
        // at 2.
        Assert.Equal(("#1B1F24", 2), (DrawingCatalog.New(DrawingKind.TrendLine, true).Color, DrawingCatalog.New(DrawingKind.TrendLine, true).AnchorCount));
        Assert.Equal(DrawingCatalog.IntermediateDegree, DrawingCatalog.New(DrawingKind.ElliottImpulse, false).Degree);
        Assert.Equal(12, DrawingCatalog.New(DrawingKind.Highlighter, false).Width);
    }

    [Fact]
    public void A_measure_reads_change_percent_pips_bars_and_time()
    {
        var series = new BarSeries(Timeframe.H1);
        series.Load(Enumerable.Range(0, 10).Select(h => new Bar { TimeSec = h * 3600L, Open = 1, High = 1, Low = 1, Close = 1 }));
        // The measure runs from hour 1 at 108_000 to 2h 1m later at 108_050. That is a change of
        // 50 points, shown as +0.00050 at 5 digits, 50/108_000 ≈ 0.046% rounded to +0.05%, and
        // +5.0 pips. It spans two bars.
        var m = DrawingMeasure.Of(3600, 108_000, 3 * 3600 + 60, 108_050, 5, series);
        Assert.Equal(("+0.00050", "+0.05%", "+5.0", 2L, "2h 1m"), (m.ChangeText(5), m.PercentText(), m.PipsText(), m.Bars, m.DurationText()));
        // BarsBetween gives 12 over twelve hours, although only ten bars are loaded.
        Assert.Equal(12, DrawingMeasure.BarsBetween(0, 12 * 3600, series));
    }

    [Fact]
    public void Templates_keep_a_look_by_name_and_a_default_for_new_drawings()
    {
        var book = new List<DrawingTemplate>();
        var drawing = DrawingCatalog.New(DrawingKind.TrendLine, false);
        drawing.Color = "#FF0000";
        drawing.Width = 3;
        // Names are trimmed and compared without case, so " Red " and then "red" leave one
        // template, which takes the later spelling. A named template is not the default.
        DrawingTemplateBook.Save(book, drawing, " Red ");
        DrawingTemplateBook.Save(book, drawing, "red");
        Assert.Equal("red", Assert.Single(DrawingTemplateBook.Of(book, DrawingKind.TrendLine)).Name);
        Assert.Null(DrawingTemplateBook.DefaultOf(book, DrawingKind.TrendLine));

        // A blank name saves the default. New then takes its color and width but not its points,
        // so Price1 is 0.
        DrawingTemplateBook.Save(book, drawing, "  ");
        var fresh = DrawingTemplateBook.New(book, DrawingKind.TrendLine, false);
        Assert.Equal(("#FF0000", 3.0, 0L), (fresh.Color, fresh.Width, fresh.Price1));
        // Removal matches "RED" against "red" regardless of case.
        Assert.True(DrawingTemplateBook.Remove(book, DrawingKind.TrendLine, "RED"));
        Assert.Empty(DrawingTemplateBook.Of(book, DrawingKind.TrendLine));
    }
}
