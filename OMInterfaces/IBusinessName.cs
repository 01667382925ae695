/*
 * Lists business names, gets or sets each one's enabled flag and short name by Guid, and adds
 * names.
 */
namespace OMInterfaces
{
    public interface IBusinessName
    {
        List<BusinessNameClass> GetBusinessnames();
        bool IsEnabled(Guid id);
        bool SetIsEnabled(Guid id, bool enabled);
        string GetShortName(Guid guid);
        bool SetShortName(Guid id, string shortname);
        bool Delete();
        bool AddName(string name, string code, out bool isenabled);
    }

}
