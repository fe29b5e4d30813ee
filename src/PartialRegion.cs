namespace XAMLRegions
{
  /// <summary>
  /// Region info with partialized infos
  /// </summary>
  internal class PartialRegion
  {
    /// <summary>
    /// Zero-based line number of the start tag.
    /// </summary>
    public int StartLine { get; set; }

    /// <summary>
    /// Character position of the start tag within its line.
    /// </summary>
    public int StartOffset { get; set; }

    /// <summary>
    /// Length of the matched start comment; zero means no tag is shown.
    /// </summary>
    public int StartLength { get; set; }

    /// <summary>
    /// Region level
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// Region name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Reference to the parent region
    /// </summary>
    public PartialRegion PartialParent { get; set; }
  }
}
