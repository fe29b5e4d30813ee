namespace XAMLRegions
{
  /// <summary>
  /// Region info with start and end parts.
  /// </summary>
  internal class Region : PartialRegion
  {
    /// <summary>
    /// Line where the region ends
    /// </summary>
    public int EndLine { get; set; }

    /// <summary>
    /// Start position on the line where the region ends
    /// </summary>
    public int EndOffset { get; set; }

    /// <summary>
    /// Length of the string that describes the regions end.
    /// </summary>
    public int EndLength { get; set; }
  }
}
