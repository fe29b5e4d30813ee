/*
 * Tests the extension through MEF, composing XAMLRegions once into a static container and asking
 * its ITaggerProvider export for taggers over stub buffers. Open makes a tagger, Tags runs one
 * request span through it, and AllTags chains them for a whole XAML text. The tests check tag
 * spans and collapsed forms, the filtering of a request to the lines it overlaps, and the
 * TagsChanged spans raised after Replace or Insert edits.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using TextModel;
using Xunit;


namespace XAMLRegions.Tests
{
  /// <summary>
  /// Reaches the extension as the editor does: through its MEF export, the tagger that it creates
  /// and a stand-in buffer.
  /// </summary>
  public class RegionTests
  {
    private const string Nested =
      "<Window>\n" +
      "  <!-- #Region Outer -->\n" +
      "  <Grid>\n" +
      "    <!-- #Region Inner -->\n" +
      "    <Button/>\n" +
      "    <!-- #EndRegion -->\n" +
      "  </Grid>\n" +
      "  <!-- #EndRegion -->\n" +
      "  <!-- #Region -->\n" +
      "  <TextBlock/>\n" +
      "  <!-- #EndRegion -->\n" +
      "</Window>";

    private static readonly CompositionContainer Container =
      new CompositionContainer(new AssemblyCatalog(Assembly.Load("XAMLRegions")));

    /// <summary>
    /// MEF's GetExportedValue throws unless exactly one ITaggerProvider export exists.
    /// </summary>
    private static ITagger<IOutliningRegionTag> Open(TextBuffer buffer) =>
      Container.GetExportedValue<ITaggerProvider>().CreateTagger<IOutliningRegionTag>(buffer);

    private static List<ITagSpan<IOutliningRegionTag>> Tags(ITagger<IOutliningRegionTag> tagger, SnapshotSpan request) =>
      tagger.GetTags(new NormalizedSnapshotSpanCollection(request)).ToList();

    private static List<ITagSpan<IOutliningRegionTag>> AllTags(string text)
    {
      var buffer = new TextBuffer(new ContentType("XAML"), text);
      return Tags(Open(buffer), new SnapshotSpan(buffer.CurrentSnapshot, 0, text.Length));
    }

    [Fact]
    public void ExportsOneSharedOutliningTaggerPerXmlOrXamlBuffer()
    {
      var export = Assert.Single(Container.GetExports<ITaggerProvider, IDictionary<string, object>>());
      // Sorted so the test does not depend on the order in which the content types are declared.
      Assert.Equal(new[] { "XAML", "XML" }, ((string[])export.Metadata["ContentTypes"]).OrderBy(name => name));
      Assert.Equal(new[] { typeof(IOutliningRegionTag) }, export.Metadata["TagTypes"]);

      var buffer = new TextBuffer(new ContentType("XAML"), Nested);
      var tagger = Open(buffer);
      // The same buffer gets the same tagger back, and another buffer gets another one.
      Assert.Same(tagger, Open(buffer));
      Assert.NotSame(tagger, Open(new TextBuffer(new ContentType("XML"), Nested)));
    }

    [Fact]
    public void TagsEachRegionFromItsStartCommentToTheEndOfItsEndLine()
    {
      var tags = AllTags(Nested);

      // Each expected span runs from its start comment to just before the break after its end
      // line, and the list follows the order in which the regions end; an unnamed region collapses
      // to "...".
      Assert.Equal(
        new[]
        {
          (Span.FromBounds(Nested.IndexOf("<!-- #Region Inner"), Nested.IndexOf("\n  </Grid>")), "Inner"),
          (Span.FromBounds(Nested.IndexOf("<!-- #Region Outer"), Nested.IndexOf("\n  <!-- #Region -->")), "Outer"),
          (Span.FromBounds(Nested.IndexOf("<!-- #Region -->"), Nested.IndexOf("\n</Window>")), "..."),
        },
        tags.Select(tag => (tag.Span.Span, (string)tag.Tag.CollapsedForm)));
      Assert.All(tags, tag => Assert.True(tag.Tag.IsDefaultCollapsed));

      // A start tag at the open region's level closes it; an end tag at another level closes nothing.
      Assert.Equal(
        new[] { (1, 3), (3, 6) },
        AllTags("<W>\n<!-- #Region 2 A -->\n<a/>\n<!-- #Region 2 B -->\n<b/>\n<!-- #EndRegion 3 -->\n<!-- #EndRegion 2 -->")
          .Select(tag => (tag.Span.Start.GetContainingLine().LineNumber, tag.Span.End.GetContainingLine().LineNumber)));
    }

    [Fact]
    public void UnmatchedTagsGiveNoRegion()
    {
      var tag = Assert.Single(AllTags("<!-- #EndRegion -->\n<!-- #Region A -->\n<a/>\n<!-- #EndRegion -->\n<!-- #Region Open -->\n<b/>"));
      Assert.Equal("A", tag.Tag.CollapsedForm);
      Assert.Equal(1, tag.Span.Start.GetContainingLine().LineNumber);
    }

    [Fact]
    public void ReturnsOnlyTheRegionsThatOverlapTheRequestedLines()
    {
      var buffer = new TextBuffer(new ContentType("XAML"), Nested);
      var tagger = Open(buffer);

      // Line 7 ends Outer; Inner ends before it and the unnamed region starts after it.
      var tag = Assert.Single(Tags(tagger, buffer.CurrentSnapshot.GetLineFromLineNumber(7).Extent));
      Assert.Equal("Outer", tag.Tag.CollapsedForm);
      // A request with no spans yields no tags.
      Assert.Empty(tagger.GetTags(new NormalizedSnapshotSpanCollection()));
    }

    [Fact]
    public void AnEditThatAddsARegionRaisesTagsChangedOverIt()
    {
      var buffer = new TextBuffer(new ContentType("XAML"), "<Grid>\n<a/>\n</Grid>");
      var tagger = Open(buffer);
      var changes = new List<SnapshotSpan>();
      tagger.TagsChanged += (sender, e) => changes.Add(e.Span);

      buffer.Replace(new Span(7, 4), "<!-- #Region New -->\n<a/>\n<!-- #EndRegion -->");

      var tag = Assert.Single(Tags(tagger, new SnapshotSpan(buffer.CurrentSnapshot, 0, buffer.CurrentSnapshot.Length)));
      Assert.Equal("New", tag.Tag.CollapsedForm);
      // Exactly one TagsChanged is expected, and its span must cover the new region.
      Assert.True(Assert.Single(changes).Contains(tag.Span));
    }

    [Fact]
    public void RenamingAnEnclosingRegionRaisesTagsChangedFromItsStart()
    {
      var buffer = new TextBuffer(new ContentType("XAML"), "<!-- #Region A -->\n<!-- #Region B -->\n<Grid/>\n<!-- #EndRegion -->\n<!-- #EndRegion -->");
      var tagger = Open(buffer);
      var changes = new List<SnapshotSpan>();
      tagger.TagsChanged += (sender, e) => changes.Add(e.Span);

      // Position 13 is the "A" in "<!-- #Region A -->", so the outer region is renamed to "Alpha".
      buffer.Replace(new Span(13, 1), "Alpha");

      Assert.Equal(0, Assert.Single(changes).Start.Position);
    }

    [Fact]
    public void AnEditWithoutRegionsRaisesNothing()
    {
      var buffer = new TextBuffer(new ContentType("XAML"), "<Grid>\n<a/>\n</Grid>");
      var tagger = Open(buffer);
      var raised = 0;
      tagger.TagsChanged += (sender, e) => raised++;

      // Inserting before "<a/>" touches no region, so no TagsChanged is expected.
      buffer.Insert(7, "<b/>\n");

      Assert.Equal(0, raised);
    }
  }
}
