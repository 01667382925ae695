namespace OMInterfaces
{
    /// <summary>
    /// Interface for Settings data
    /// </summary>
    public interface ISettingsDataBackup
    {
        /// <summary>
        /// Counterpart of GetAllSettings; every setting travels as a string key/value pair.
        /// </summary>
        bool SetAllSettings(Dictionary<string, string> settingsDictionary);
        Dictionary<string, string> GetAllSettings();
    }
}
