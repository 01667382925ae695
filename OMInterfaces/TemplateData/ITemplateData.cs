/*
 * Reorders templates from a Guid-to-position map and asynchronously checks whether any printers or
 * templates exist.
 */
namespace OMInterfaces.TemplateData
{
    public interface ITemplateData
    {
        Task<bool> SortTemplates(Dictionary<Guid, int> templateItems);
        Task<bool> AnyPrintersAsync();
        Task<bool> AnyTemplatesAsync();
    }
}
