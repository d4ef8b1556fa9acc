// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which no registry here serves.
// Values are kept in a JSON file in the user's local application-data folder, so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            static readonly object Gate = new object();

            // Read at each call, so a file removed or written by another run is seen at once.
            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dalvolia", "settings.json");

            static Dictionary<string, string> Load()
            {
                return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            }

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            {
                lock (Gate)
                {
                    return Load().TryGetValue(key, out var value) ? value : defaultValue;
                }
            }

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                lock (Gate)
                {
                    var values = Load();
                    values[key] = value;
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                    return true;
                }
            }
        }
    }
}
