// A stand-in for Visual Studio's text model: a snapshot of a buffer's text and its lines, just enough
// for the extension, its example and its tests to run outside Visual Studio.
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace TextModel
{
  /// <summary>
  /// The text of one version of a buffer, split into lines at \r\n, \n and \r.
  /// </summary>
  internal sealed class TextSnapshot : ITextSnapshot
  {
    private readonly string text;
    private readonly List<TextSnapshotLine> lines = new List<TextSnapshotLine>();

    public TextSnapshot(ITextBuffer buffer, ITextVersion version, string text)
    {
      this.TextBuffer = buffer;
      this.Version = version;
      this.text = text;

      int start = 0;
      for (int i = 0; i < text.Length; i++)
      {
        if (text[i] == '\r' || text[i] == '\n')
        {
          int breakLength = text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
          this.lines.Add(new TextSnapshotLine(this, this.lines.Count, start, i - start, breakLength));
          i += breakLength - 1;
          start = i + 1;
        }
      }
      this.lines.Add(new TextSnapshotLine(this, this.lines.Count, start, text.Length - start, 0));
    }

    public ITextBuffer TextBuffer { get; }

    public IContentType ContentType => this.TextBuffer.ContentType;

    public ITextVersion Version { get; }

    public int Length => this.text.Length;

    public int LineCount => this.lines.Count;

    public IEnumerable<ITextSnapshotLine> Lines => this.lines;

    public char this[int position] => this.text[position];

    public string GetText(Span span) => this.text.Substring(span.Start, span.Length);

    public string GetText(int startIndex, int length) => this.text.Substring(startIndex, length);

    public string GetText() => this.text;

    public ITextSnapshotLine GetLineFromLineNumber(int lineNumber) => this.lines[lineNumber];

    /// <summary>
    /// A linear search: a position past Length gives the last line and a negative one throws
    /// InvalidOperationException from Last, where Visual Studio throws ArgumentOutOfRangeException
    /// for both.
    /// </summary>
    public ITextSnapshotLine GetLineFromPosition(int position) => this.lines.Last(line => line.Start.Position <= position);

    public int GetLineNumberFromPosition(int position) => this.GetLineFromPosition(position).LineNumber;

    public char[] ToCharArray(int startIndex, int length) => throw new NotSupportedException();
    public void CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count) => throw new NotSupportedException();
    public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) => throw new NotSupportedException();
    public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    public void Write(TextWriter writer, Span span) => throw new NotSupportedException();
    public void Write(TextWriter writer) => throw new NotSupportedException();
  }


  /// <summary>
  /// One line of a snapshot, with the line break that ends it.
  /// </summary>
  internal sealed class TextSnapshotLine : ITextSnapshotLine
  {
    private readonly int start;

    public TextSnapshotLine(ITextSnapshot snapshot, int lineNumber, int start, int length, int lineBreakLength)
    {
      this.Snapshot = snapshot;
      this.LineNumber = lineNumber;
      this.start = start;
      this.Length = length;
      this.LineBreakLength = lineBreakLength;
    }

    public ITextSnapshot Snapshot { get; }

    public int LineNumber { get; }

    public int Length { get; }

    public int LineBreakLength { get; }

    public int LengthIncludingLineBreak => this.Length + this.LineBreakLength;

    public SnapshotPoint Start => new SnapshotPoint(this.Snapshot, this.start);

    public SnapshotPoint End => this.Start + this.Length;

    public SnapshotPoint EndIncludingLineBreak => this.End + this.LineBreakLength;

    public SnapshotSpan Extent => new SnapshotSpan(this.Start, this.End);

    public SnapshotSpan ExtentIncludingLineBreak => new SnapshotSpan(this.Start, this.EndIncludingLineBreak);

    public string GetText() => this.Snapshot.GetText(this.start, this.Length);

    public string GetTextIncludingLineBreak() => this.Snapshot.GetText(this.start, this.LengthIncludingLineBreak);

    public string GetLineBreakText() => this.Snapshot.GetText(this.End, this.LineBreakLength);
  }
}
