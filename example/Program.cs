// Does Visual Studio's part: composes the extension with MEF, hands it a buffer and prints its tags.
// Usage: dotnet run --project example -- FILE [EDITED]
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using TextModel;

// Reads a file, picks a content type from its extension, and puts the text in a stub buffer. It
// then composes the XAMLRegions assembly with MEF and takes the first tagger provider whose
// metadata lists a type the buffer is of and the outlining tag type. It prints the tags over the
// whole snapshot. If a second file is given, its difference from the first is applied as a single
// Replace, each TagsChanged is logged, and the tags are printed again. PrintTags and Lines are
// local functions that use the buffer and tagger set up here.
string text = File.ReadAllText(args[0]);
string extension = Path.GetExtension(args[0]).ToLowerInvariant();
// The extension is lowercased, so ".XAML" also maps to XAML; any other extension gets "text", and
// then only a provider listing "text" would match.
var contentType = new ContentType(extension == ".xaml" ? "XAML" : extension == ".xml" ? "XML" : "text");
var buffer = new TextBuffer(contentType, text);

var container = new CompositionContainer(new AssemblyCatalog(Assembly.Load("XAMLRegions")));
var provider = container.GetExports<ITaggerProvider, IProviderMetadata>()
  .FirstOrDefault(export => export.Metadata.ContentTypes.Any(contentType.IsOfType)
    && export.Metadata.TagTypes.Contains(typeof(IOutliningRegionTag)));
if (provider == null)
{
  Console.WriteLine($"No outlining is offered for content type {contentType.TypeName}.");
  return;
}

ITagger<IOutliningRegionTag> tagger = provider.Value.CreateTagger<IOutliningRegionTag>(buffer);
PrintTags();

if (args.Length > 1)
{
  string edited = File.ReadAllText(args[1]);
  // The shared prefix and suffix are trimmed so only the differing middle is replaced: "abcd"
  // against "abXd" gives start 2 and end 1, so Replace(2..3, "X").
  int common = Math.Min(text.Length, edited.Length);
  int start = 0;
  while (start < common && text[start] == edited[start])
  {
    start++;
  }
  int end = 0;
  // The bound common - start stops the suffix from overlapping the prefix: "aa" against "aaa"
  // gives start 2 and end 0, an insert of "a" at 2.
  while (end < common - start && text[text.Length - 1 - end] == edited[edited.Length - 1 - end])
  {
    end++;
  }

  // Subscribed only after the first print and before the edit, so only the edit's change events
  // are printed.
  tagger.TagsChanged += (sender, e) => Console.WriteLine($"TagsChanged: lines {Lines(e.Span)}");
  buffer.Replace(Span.FromBounds(start, text.Length - end), edited.Substring(start, edited.Length - start - end));
  PrintTags();
}

void PrintTags()
{
  var snapshot = buffer.CurrentSnapshot;
  foreach (var tag in tagger.GetTags(new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, snapshot.Length))))
  {
    Console.WriteLine($"Region lines {Lines(tag.Span)}, {(tag.Tag.IsDefaultCollapsed ? "collapsed" : "expanded")} by default, shows \"{tag.Tag.CollapsedForm}\"");
  }
}

static string Lines(SnapshotSpan span) => $"{span.Start.GetContainingLine().LineNumber + 1}-{span.End.GetContainingLine().LineNumber + 1}";

/// <summary>
/// The metadata that a tagger provider's ContentType and TagType attributes give its export.
/// </summary>
public interface IProviderMetadata
{
  string[] ContentTypes { get; }
  Type[] TagTypes { get; }
}
