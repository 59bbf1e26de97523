using System.Configuration;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Reads the application's appSettings, falling back to a default when a setting is absent or
    /// unreadable.
    /// </summary>
    public static class ConfigHelper
    {
        public static string GetStringSetting(string name, string defaultValue)
        {
            return ConfigurationManager.AppSettings[name] ?? defaultValue;
        }

        public static bool GetBoolSetting(string name, bool defaultValue)
        {
            return bool.TryParse(GetStringSetting(name, null), out var value) ? value : defaultValue;
        }
    }
}
