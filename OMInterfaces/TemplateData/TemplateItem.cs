/*
 * Seq is the only property that can be set after creation; Name and XmlData default to empty
 * strings, and record equality compares Thumbnail by array reference.
 */
namespace OMInterfaces.TemplateData
{
    /// <summary>
    /// An item representing a template snippet
    /// </summary>
    public record TemplateItem(Guid Id)
    {
        public int Seq { get; set; }

        public string Name { get; init; } = string.Empty;
        public string XmlData { get; init; } = string.Empty;
        public byte[]? Thumbnail { get; init; }
        public string Channel { get; init; }
        public string Description { get; init; }

    }
}
