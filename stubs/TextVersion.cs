// A stand-in for Visual Studio's text model: versions of a buffer and the changes between them, just
// enough for Text.Data's SnapshotSpan.TranslateTo to move spans across edits outside Visual Studio.
using Microsoft.VisualStudio.Text;
using System;
using System.Collections.ObjectModel;


namespace TextModel
{
  /// <summary>
  /// One version of a buffer, linked to the next one by the changes of the edit that followed it.
  /// </summary>
  internal sealed class TextVersion : ITextVersion
  {
    public TextVersion(ITextBuffer buffer, int versionNumber, int length)
    {
      this.TextBuffer = buffer;
      this.VersionNumber = versionNumber;
      this.Length = length;
    }

    public ITextBuffer TextBuffer { get; }

    public int VersionNumber { get; }

    public int Length { get; }

    public ITextVersion Next { get; private set; }

    public INormalizedTextChangeCollection Changes { get; private set; }

    internal void Link(TextVersion next, ITextChange change)
    {
      this.Changes = new TextChangeCollection(change);
      this.Next = next;
    }

    public int ReiteratedVersionNumber => throw new NotSupportedException();
    public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) => throw new NotSupportedException();
    public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => throw new NotSupportedException();
    public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    public ITrackingSpan CreateCustomTrackingSpan(Span span, TrackingFidelityMode trackingFidelity, object customState, CustomTrackToVersion behavior) => throw new NotSupportedException();
  }


  /// <summary>
  /// The one replacement that an edit makes: old text at a position, replaced by new text.
  /// </summary>
  internal sealed class TextChange : ITextChange
  {
    public TextChange(int position, string oldText, string newText)
    {
      this.OldPosition = position;
      this.OldText = oldText;
      this.NewText = newText;
    }

    public int OldPosition { get; }

    public int NewPosition => this.OldPosition;

    public string OldText { get; }

    public string NewText { get; }

    public int OldLength => this.OldText.Length;

    public int NewLength => this.NewText.Length;

    public int OldEnd => this.OldPosition + this.OldLength;

    public int NewEnd => this.NewPosition + this.NewLength;

    public Span OldSpan => new Span(this.OldPosition, this.OldLength);

    public Span NewSpan => new Span(this.NewPosition, this.NewLength);

    public int Delta => this.NewLength - this.OldLength;

    public int LineCountDelta => throw new NotSupportedException();
  }


  /// <summary>
  /// The changes from one version to the next; an edit here makes one.
  /// </summary>
  internal sealed class TextChangeCollection : ReadOnlyCollection<ITextChange>, INormalizedTextChangeCollection
  {
    public TextChangeCollection(params ITextChange[] changes) : base(changes)
    {
    }

    public bool IncludesLineChanges => throw new NotSupportedException();
  }
}
