using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Shared
{
    // The user of this start: the settings, kept in a file under persistentDataPath, and the account.
    public static class UserHolder
    {
        private const string FileName = "user_settings.json";

        private static UserSettings _userSettings;

        public static UserSettings UserSettings => _userSettings ??= Read();

        public static UserInfo UserInfo { get; set; } = new UserInfo();

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        // The start of the program: the settings are read afresh and no account is known yet.
        public static void Load()
        {
            _userSettings = Read();
            UserInfo = new UserInfo();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(UserSettings, Formatting.Indented));
        }

        // A missing or unreadable file gives the settings of a new user.
        private static UserSettings Read()
        {
            if (!File.Exists(FilePath))
                return new UserSettings();
            try
            {
                return JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(FilePath)) ?? new UserSettings();
            }
            catch (JsonException e)
            {
                Debug.LogWarning($"[UserHolder] {FileName} is not readable: {e.Message}");
                return new UserSettings();
            }
        }
    }
}
