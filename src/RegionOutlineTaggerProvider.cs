/*
 * Exported through MEF, so the editor asks it for outlining taggers on XML and XAML buffers.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;


namespace XAMLRegions
{
  [Export(typeof(ITaggerProvider))]
  [TagType(typeof(IOutliningRegionTag))]
  [ContentType("XML")]
  [ContentType("XAML")]
  internal sealed class RegionOutlineTaggerProvider : ITaggerProvider
  {
    public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
    {
      // The tagger is cached in the buffer's property bag, so repeated requests for one buffer
      // reuse one tagger and its RegionSearch instead of parsing again.
      return buffer.Properties.GetOrCreateSingletonProperty(() => new RegionOutlineTagger(buffer) as ITagger<T>);
    }
  }
}
