/*
 * Turns the regions found by RegionSearch into collapsed outlining tags for the editor. The
 * constructor registers the buffer, which parses it once, and then subscribes to RegionsChanged.
 * Each later reparse that reports a change raises TagsChanged over the span RegionSearch recorded.
 * GetTags reads the latest region list and snapshot from the same RegionSearch and returns a tag
 * for each region whose lines overlap the requested spans.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace XAMLRegions
{
  /// <summary>
  /// Tags all identified text regions
  /// </summary>
  internal sealed class RegionOutlineTagger : ITagger<IOutliningRegionTag>
  {
    public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

    /// <summary>
    /// Holds the parse state for one buffer; the constructor and both methods work through this
    /// single instance.
    /// </summary>
    private readonly RegionSearch regionSearch = new RegionSearch();


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="buffer">The current text buffer</param>
    public RegionOutlineTagger(ITextBuffer buffer)
    {
      // Initialize the region search
      this.regionSearch.RegisterBuffer(buffer);
      // React on changes
      this.regionSearch.RegionsChanged += this.RegionSearch_RegionsChanged;
    }


    /// <summary>
    /// Fires the <see cref="TagsChanged"/> event
    /// </summary>
    private void RegionSearch_RegionsChanged(object sender, EventArgs e)
    {
      // With no subscribers there is nothing to notify, so the change bounds are not read.
      if (this.TagsChanged != null)
      {
        var snapshot = this.regionSearch.CurrentSnapshot;
        // ChangeStart and ChangeEnd cover the removed spans and all current region spans from the
        // last parse; Parse raises the event only when ChangeStart is not above ChangeEnd.
        var span = Span.FromBounds(this.regionSearch.ChangeStart, this.regionSearch.ChangeEnd);

        if (snapshot == null)
        {
          return;
        }

        // A SnapshotSpan cannot extend past the snapshot length, so such a span is dropped rather
        // than raised.
        if (span.End > snapshot.Length)
        {
          return;
        }

        this.TagsChanged(
          this,
          new SnapshotSpanEventArgs(new SnapshotSpan(snapshot, span)));
      }
    }


    /// <summary>
    /// Returns the identified tag information
    /// </summary>
    /// <param name="spans">NA</param>
    public IEnumerable<ITagSpan<IOutliningRegionTag>> GetTags(NormalizedSnapshotSpanCollection spans)
    {
      if (spans.Count == 0)
      {
        yield break;
      }

      // Get regions
      ReadOnlyCollection<Region> regions = this.regionSearch.GetRegions();
      ITextSnapshot currentSnapshot = this.regionSearch.GetCurrentSnapshot();
      SnapshotPoint start = spans[0].Start;
      // Only the outer bounds of the normalized collection are used, so one span from the first
      // start to the last end covers every requested span and the gaps between them.
      SnapshotPoint end = spans[spans.Count - 1].End;

      if (start.Snapshot == null
        || end.Snapshot == null
        || start.Snapshot != end.Snapshot
        || end.Position < start.Position)
      {
        yield break;
      }

      // Requested spans may belong to an older snapshot than the one the regions were parsed from;
      // translating keeps their line numbers comparable with the stored region lines.
      SnapshotSpan snapshotSpan = new SnapshotSpan(start, end).TranslateTo(currentSnapshot, SpanTrackingMode.EdgeExclusive);
      int startLineNumber = snapshotSpan.Start.GetContainingLine().LineNumber;
      int endLineNumber = snapshotSpan.End.GetContainingLine().LineNumber;

      foreach (Region region in regions)
      {
        if (region.StartLine <= endLineNumber && region.EndLine >= startLineNumber)
        {
          ITextSnapshotLine startLine = currentSnapshot.GetLineFromLineNumber(region.StartLine);
          ITextSnapshotLine endLine = currentSnapshot.GetLineFromLineNumber(region.EndLine);

          if (region.StartLine >= 0)
          {
            if (region.StartLength != 0)
            {
              // The tag runs from the start tag's offset on its first line to the end of the
              // closing line, so the closing tag is folded in. It starts collapsed and shows the
              // region name, which Parse sets to "..." when the tag has none.
              yield return new TagSpan<IOutliningRegionTag>(
                new SnapshotSpan(
                  startLine.Start + region.StartOffset,
                  endLine.End),
                new OutliningRegionTag(
                  isDefaultCollapsed: true,
                  isImplementation: false,
                  collapsedForm: region.Name,
                  collapsedHintForm: region.Name));
            }
          }
        }
      }
    }
  }
}
