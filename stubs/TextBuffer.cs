// A stand-in for Visual Studio's text model: a text buffer and a content type, just enough for the
// extension, its example and its tests to run outside Visual Studio.
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;


namespace TextModel
{
  /// <summary>
  /// An editable text that makes a new snapshot and version on each edit.
  /// </summary>
  public sealed class TextBuffer : ITextBuffer
  {
    private TextSnapshot currentSnapshot;

    public TextBuffer(IContentType contentType, string text)
    {
      this.ContentType = contentType;
      this.currentSnapshot = new TextSnapshot(this, new TextVersion(this, 0, text.Length), text);
    }

    public event EventHandler<TextContentChangedEventArgs> Changed;

    public PropertyCollection Properties { get; } = new PropertyCollection();

    public IContentType ContentType { get; }

    public ITextSnapshot CurrentSnapshot => this.currentSnapshot;

    public ITextSnapshot Insert(int position, string text) => this.Replace(new Span(position, 0), text);

    public ITextSnapshot Delete(Span deleteSpan) => this.Replace(deleteSpan, string.Empty);

    public ITextSnapshot Replace(Span replaceSpan, string replaceWith)
    {
      TextSnapshot before = this.currentSnapshot;
      string text = before.GetText(0, replaceSpan.Start) + replaceWith + before.GetText(replaceSpan.End, before.Length - replaceSpan.End);
      var version = new TextVersion(this, before.Version.VersionNumber + 1, text.Length);
      ((TextVersion)before.Version).Link(version, new TextChange(replaceSpan.Start, before.GetText(replaceSpan), replaceWith));
      this.currentSnapshot = new TextSnapshot(this, version, text);
      // Only Changed is raised here; Visual Studio's buffer also raises Changing,
      // ChangedHighPriority, ChangedLowPriority and PostChanged, which in this stub throw on
      // subscribe.
      this.Changed?.Invoke(this, new TextContentChangedEventArgs(before, this.currentSnapshot, EditOptions.None, null));
      return this.currentSnapshot;
    }

    public bool EditInProgress => throw new NotSupportedException();
    public ITextEdit CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) => throw new NotSupportedException();
    public ITextEdit CreateEdit() => throw new NotSupportedException();
    public IReadOnlyRegionEdit CreateReadOnlyRegionEdit() => throw new NotSupportedException();
    public void TakeThreadOwnership() => throw new NotSupportedException();
    public bool CheckEditAccess() => throw new NotSupportedException();
    public void ChangeContentType(IContentType newContentType, object editTag) => throw new NotSupportedException();
    public bool IsReadOnly(int position) => throw new NotSupportedException();
    public bool IsReadOnly(int position, bool isEdit) => throw new NotSupportedException();
    public bool IsReadOnly(Span span) => throw new NotSupportedException();
    public bool IsReadOnly(Span span, bool isEdit) => throw new NotSupportedException();
    public NormalizedSpanCollection GetReadOnlyExtents(Span span) => throw new NotSupportedException();
    public event EventHandler<SnapshotSpanEventArgs> ReadOnlyRegionsChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    public event EventHandler<TextContentChangedEventArgs> ChangedLowPriority { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    public event EventHandler<TextContentChangedEventArgs> ChangedHighPriority { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    public event EventHandler<TextContentChangingEventArgs> Changing { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    public event EventHandler PostChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
  }


  /// <summary>
  /// A content type known by its name alone, such as XAML, XML or text.
  /// </summary>
  public sealed class ContentType : IContentType
  {
    public ContentType(string typeName)
    {
      this.TypeName = typeName;
    }

    public string TypeName { get; }

    /// <summary>
    /// Compares this type's own name only, ignoring case; Visual Studio's IsOfType also matches the
    /// type's base types.
    /// </summary>
    public bool IsOfType(string type) => string.Equals(this.TypeName, type, StringComparison.OrdinalIgnoreCase);

    public string DisplayName => throw new NotSupportedException();
    public IEnumerable<IContentType> BaseTypes => throw new NotSupportedException();
  }
}
