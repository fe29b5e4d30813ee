using Microsoft.VisualStudio.Text;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;


namespace XAMLRegions
{
  /// <summary>
  /// Identifies #Region tags in XAML documents
  /// </summary>
  internal sealed class RegionSearch
  {
    // The buffer that is curretly active
    private ITextBuffer buffer;
    // The current snapshot
    private ITextSnapshot currentSnapshot;

    // Regular expression to identify the start tag
    private readonly Regex startRegionText = new Regex(
      "<!--\\s*#?Region:*\\s*(.*)\\s*-->",
      RegexOptions.IgnoreCase);

    // Regular expression to identify the end tag
    private readonly Regex endRegionText = new Regex(
      "<!--\\s*#?End ?Region*\\s*(.*)\\s*-->",
      RegexOptions.IgnoreCase);

    // List with the current regions
    private List<Region> regions = new List<Region>();

    /// <summary>
    /// Informs about changes in the region structure
    /// </summary>
    public event EventHandler RegionsChanged;


    /// <summary>
    /// Registet buffer changes
    /// </summary>
    internal void RegisterBuffer(ITextBuffer buffer)
    {
      // Store the current buffer so we can easily respond to event behind the curtain
      this.buffer = buffer;
      // Store the current snapshot
      this.currentSnapshot = buffer.CurrentSnapshot;
      // Hook into buffer changed events
      buffer.Changed += this.buffer_Changed;
      // Regions are parsed once at registration, so tags exist before the first edit.
      this.Parse();
    }


    /// <summary>
    /// Return all regions
    /// </summary>
    internal ReadOnlyCollection<Region> GetRegions()
    {
      return this.regions.AsReadOnly();
    }


    /// <summary>
    /// Return the current snapshot
    /// </summary>
    internal ITextSnapshot GetCurrentSnapshot()
    {
      return this.currentSnapshot;
    }


    /// <summary>
    /// Reacts on changes in the buffer. Reparse all regions.
    /// </summary>
    private void buffer_Changed(object sender, TextContentChangedEventArgs e)
    {
      ITextBuffer buffer = (ITextBuffer)sender;

      // Events for a snapshot that is no longer current are skipped; a later event carries the
      // newer text.
      if (e.After != buffer.CurrentSnapshot)
      {
        return;
      }

      this.Parse();
    }


    /// <summary>
    /// Read access to the current snapshot
    /// </summary>
    public ITextSnapshot CurrentSnapshot
    {
      get { return this.currentSnapshot; }
    }


    /// <summary>
    /// Offset where the changes start
    /// </summary>
    public int ChangeStart { get; private set; }


    /// <summary>
    /// Offset where the changes end
    /// </summary>
    public int ChangeEnd { get; private set; }


    /// <summary>
    /// Parsing the file for XAML region definitions
    /// </summary>
    private void Parse()
    {
      // Store the current snapshot
      ITextSnapshot oldSnapshot = this.currentSnapshot;
      // The old snapshot is kept so the previous regions can be moved onto the new text before
      // comparing.
      this.currentSnapshot = this.buffer.CurrentSnapshot;

      // List to keep all regions
      List<Region> newRegions = new List<Region>();

      // Region read in from the start tag
      PartialRegion partialRegion = null;

      // Iterate over all text lines
      foreach (ITextSnapshotLine line in this.currentSnapshot.Lines)
      {
        int startIndex = -1;
        int length = 0;
        string lineText = line.GetText();

        // Check if the current line contains a start tag
        Match matchStart = this.startRegionText.Match(lineText);
        // Check if the current line contains an end tag
        Match matchEnd = this.endRegionText.Match(lineText);

        // Start tags take priority: a line matching both patterns is handled as a start.
        if (matchStart.Success && matchStart.Groups.Count == 2)
        {
          // Store where the regions takes place in the line
          startIndex = matchStart.Index;
          length = matchStart.Length;

          // Get the region name
          string regionName = matchStart.Groups[1].Value;
          regionName = regionName.Trim();
          if (regionName.Length == 0)
          {
            // A start tag without a name still collapses, and shows this placeholder.
            regionName = "...";
          }

          // Complete the previous region level when the following region has the same level
          int previousLevel = partialRegion != null ? partialRegion.Level : 1;

          // Get the level of the current region
          int currentLevel;
          // When no level number is found, the new region nests one level below the open one; with
          // no open region it becomes level 2.
          if (!TryGetLevel(lineText, startIndex, out currentLevel))
          {
            currentLevel = previousLevel + 1;
          }

          // A start tag at the same level as the open region closes that region on this line and
          // opens a sibling with the same parent.
          if (previousLevel == currentLevel && partialRegion != null)
          {
            newRegions.Add(new Region()
            {
              Name = partialRegion.Name,
              Level = partialRegion.Level,
              StartLine = partialRegion.StartLine,
              StartOffset = partialRegion.StartOffset,
              StartLength = partialRegion.StartLength,
              EndLine = line.LineNumber,
            });

            partialRegion = new PartialRegion()
            {
              Name = regionName,
              Level = currentLevel,
              StartLine = line.LineNumber,
              StartOffset = startIndex,
              StartLength = length,
              PartialParent = partialRegion.PartialParent
            };
          }
          else
          {
            partialRegion = new PartialRegion()
            {
              Name = regionName,
              Level = currentLevel,
              StartLine = line.LineNumber,
              StartOffset = startIndex,
              StartLength = length,
              PartialParent = partialRegion
            };
          }
        }
        else if (matchEnd.Success)
        {
          length = matchEnd.Length;

          // A previous level should exist since the current line contains an end region tag
          int currentLevel = partialRegion != null ? partialRegion.Level : 1;

          // Get the level of the closing tag
          int closingLevel;
          // No start tag matched here, so startIndex is still -1 and the level is read from the
          // whole line text.
          if (!TryGetLevel(lineText, startIndex, out closingLevel))
          {
            closingLevel = currentLevel;
          }

          // An end tag closes the innermost open region only when the levels agree; a stray end
          // tag with nothing open is dropped.
          if (partialRegion != null && currentLevel == closingLevel)
          {
            newRegions.Add(new Region
            {
              Name = partialRegion.Name,
              Level = currentLevel,
              StartLine = partialRegion.StartLine,
              StartOffset = partialRegion.StartOffset,
              StartLength = partialRegion.StartLength,
              EndLine = line.LineNumber,
              EndOffset = matchEnd.Index,
              EndLength = length
            });

            // Returning to the parent lets the next end tag close the enclosing region.
            partialRegion = partialRegion.PartialParent;
          }
        }
      }

      // Translate old regions
      var oldSpans = new List<Span>(this.regions.Select(
        r => AsSnapshotSpan(r, oldSnapshot)
              .TranslateTo(this.currentSnapshot, SpanTrackingMode.EdgeExclusive)
              .Span));

      // Translate new regions
      var newSpans = new List<Span>(newRegions.Select(r => AsSnapshotSpan(r, this.currentSnapshot).Span));

      // Compare the list of old and new regions
      // https://msdn.microsoft.com/en-us/library/ee197053.aspx
      NormalizedSpanCollection oldSpanCollection = new NormalizedSpanCollection(oldSpans);
      NormalizedSpanCollection newSpanCollection = new NormalizedSpanCollection(newSpans);
      // Removed spans are the parts covered before the edit but not after; they must be redrawn
      // without their old outline.
      NormalizedSpanCollection removed = NormalizedSpanCollection.Difference(oldSpanCollection, newSpanCollection);

      // Start above end marks an empty change until one of the lists below widens it.
      this.ChangeStart = int.MaxValue;
      this.ChangeEnd = -1;

      if (removed.Count > 0)
      {
        this.ChangeStart = removed[0].Start;
        this.ChangeEnd = removed[removed.Count - 1].End;
      }

      // A region is added when its end tag is read, so an enclosing region follows the regions
      // inside it: the smallest start and the last end bound all current regions.
      if (newSpans.Count > 0)
      {
        this.ChangeStart = Math.Min(this.ChangeStart, newSpans.Min(s => s.Start));
        this.ChangeEnd = Math.Max(this.ChangeEnd, newSpans[newSpans.Count - 1].End);
      }

      // Regions are swapped in before listeners are told, so their GetTags call sees the new list.
      this.regions = newRegions;

      // With no old and no new regions nothing changed, and listeners are not called.
      if (this.ChangeStart > this.ChangeEnd)
      {
        return;
      }

      // Inform all listeners that the region structure has changed
      if (this.RegionsChanged != null)
      {
        this.RegionsChanged.Invoke(this, EventArgs.Empty);
      }
    }

    private static bool TryGetLevel(string text, int startIndex, out int level)
    {
      level = -1;
      // The level is the number that follows the Region keyword of the tag, as in "#Region 2 Name".
      Match levelMatch = Regex.Match(text.Substring(startIndex + 1), "Region*:*\\s*(\\d+)\\b", RegexOptions.IgnoreCase);
      if (levelMatch.Success
          && int.TryParse(levelMatch.Groups[1].Value, out level)) {
        return true;
      }

      return false;
    }

    private static SnapshotSpan AsSnapshotSpan(Region region, ITextSnapshot snapshot)
    {
      ITextSnapshotLine startLine = snapshot.GetLineFromLineNumber(region.StartLine);
      // A one-line region reuses the start line instead of looking it up again.
      ITextSnapshotLine endLine = region.StartLine == region.EndLine ? startLine : snapshot.GetLineFromLineNumber(region.EndLine);
      return new SnapshotSpan(startLine.Start + region.StartOffset, endLine.End);
    }
  }
}
