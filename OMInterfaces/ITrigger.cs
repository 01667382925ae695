/*
 * Stores and reads checklist items under a setting key, and checks one item.
 */
namespace OMInterfaces
{
    public interface ITrigger
    {
        bool SetTriggers(string setting, SettingsCheckList[] texts);
        SettingsCheckList[] GetTriggers(string setting);
        bool GetTrigger(string setting, string text);
    }
}
