/*
 * Copies the application's user settings to and from a string-keyed dictionary, working on the
 * shared Settings.Default instance. GetSettings turns every defined setting into text. SetSettings
 * goes the other way: for each key that names a defined setting, it picks a parser from the
 * runtime type of that setting's current value, assigns the parsed value, and saves once at the
 * end. A dictionary from GetSettings is therefore the shape SetSettings accepts.
 */
using System.Configuration;

namespace ImageFlowExpress6.BackupRestore;

using Settings = ImageFlowExpress6.Properties.Settings;

static class SettingsUpdate
{
    public static bool SetSettings(Dictionary<string, string> settingsDictionary)
    {
        var settings = Settings.Default.Properties.OfType<SettingsProperty>().ToList();

        foreach (var kvp in settingsDictionary)
        {
            // Keys that match no defined setting are skipped without error.
            var settingProperty = settings.Where(p => p.Name == kvp.Key).FirstOrDefault();
            if (settingProperty != null)
            {
                // Dispatch uses the current value's runtime type, so a setting whose current value
                // is null matches no branch below and reaches the throw.
                var settingValue = Settings.Default[kvp.Key];
                if (settingValue is string)
                {
                    Settings.Default[kvp.Key] = kvp.Value;
                }
                else if (settingValue is bool)
                {
                    // The TryParse result is ignored, so unparsable text stores the type's
                    // default: "yes" becomes false here, and "abc" becomes 0 in the numeric
                    // branches.
                    bool.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is int)
                {
                    int.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is double)
                {
                    double.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is long)
                {
                    long.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is byte)
                {
                    byte.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is short)
                {
                    short.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is Guid)
                {
                    Guid.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is DateTime)
                {
                    // Parsing uses the current culture, so the text must match that culture's date
                    // format.
                    DateTime.TryParse(kvp.Value, out var result);
                    Settings.Default[kvp.Key] = result;
                }
                else if (settingValue is IfCommonData.Enums.HotfolderSortOrder)
                {
                    // The comparison is exact and case-sensitive, so "ascending" or an empty
                    // string stores Descending.
                    if (kvp.Value == "Ascending")
                    {
                        Settings.Default[kvp.Key] = IfCommonData.Enums.HotfolderSortOrder.Ascending;
                    }
                    else
                    {
                        Settings.Default[kvp.Key] = IfCommonData.Enums.HotfolderSortOrder.Descending;
                    }
                }
                else if (settingValue is IfCommonData.Enums.HotfolderSortMode)
                {
                    // Any value other than exactly "Name" stores Date.
                    if (kvp.Value == "Name")
                    {
                        Settings.Default[kvp.Key] = IfCommonData.Enums.HotfolderSortMode.Name;
                    }
                    else
                    {
                        Settings.Default[kvp.Key] = IfCommonData.Enums.HotfolderSortMode.Date;
                    }
                }
                else
                {
                    // Throwing skips Save, so assignments made earlier in this call stay in memory
                    // but are not persisted.
                    throw new NotImplementedException();
                }
            }
        }
        // Save runs once, after all keys are processed, and the method returns true whenever no
        // exception was thrown.
        Settings.Default.Save();
        return true;
    }

    public static Dictionary<string, string> GetSettings()
    {
        Dictionary<string, string> settingsDictionary = new Dictionary<string, string>();

        var settings = Settings.Default.Properties.OfType<SettingsProperty>().ToList();

        foreach (var sp in settings)
        {
            var settingValue = Settings.Default[sp.Name];
            if (settingValue == null)
            {
                // A null value is written as an empty string, which a string setting later
                // restores as empty text rather than null.
                settingsDictionary.Add(sp.Name, string.Empty);
            }
            else
            {
                settingsDictionary.Add(sp.Name, settingValue.ToString());
            }
        }
        return settingsDictionary;
    }
}
