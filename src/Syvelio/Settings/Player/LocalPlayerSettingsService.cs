/*
 * Stores per-player string values in one section of a Godot ConfigFile encrypted with a
 * passphrase, and lets callers subscribe to changes by key. Every read and write reloads the whole
 * file, and every write saves it back, so only the handler table lives in memory. Objects go
 * through the same path as JSON strings. SetString and DeleteKey invoke the key's handlers after
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Godot;
using Syvelio.Settings.Player;

namespace Syvelio.Settings.Player
{
    public class LocalPlayerSettingsService : ILocalPlayerSettingsService
    {
        private readonly string _encryptionKey;
        private readonly string _configPath;
        private const string SectionKey = "LocalPlayer";

        /// <summary>
        /// Holds one combined multicast delegate per key. An entry can become null once its last
        /// handler is removed; the `is { }` checks skip it.
        /// </summary>
        private readonly Dictionary<string, Action> _changeHandlers = new();

        public LocalPlayerSettingsService(string encryptionKey, string configPath = "user://LocalPlayerSettings.cfg")
        {
            _encryptionKey = encryptionKey;
            _configPath = configPath;
        }

        public void SetString(string key, string value)
        {
            var config = LoadConfig();
            config.SetValue(SectionKey, key, value);
            SaveConfig(config);

            // Handlers run after the save call whether or not saving reported an error.
            if (_changeHandlers.GetValueOrDefault(key) is { } handler)
            {
                handler.Invoke();
            }
        }

        public string GetString(string key)
        {
            var config = LoadConfig();
            // A missing key throws ArgumentException instead of returning the empty default, so
            // call HasKey first. GetObject inherits this behavior.
            if (!config.HasSectionKey(SectionKey, key))
                throw new ArgumentException($"Key '{key}' not found.");

            return config.GetValue(SectionKey, key, "").ToString();
        }

        public bool HasKey(string key)
        {
            var config = LoadConfig();
            return config.HasSectionKey(SectionKey, key);
        }

        public void DeleteKey(string key)
        {
            var config = LoadConfig();
            config.EraseSectionKey(SectionKey, key);
            SaveConfig(config);

            if (_changeHandlers.GetValueOrDefault(key) is { } handler)
            {
                handler.Invoke();
            }
        }

        public void SetObject<T>(string key, T value)
        {
            string json = JsonSerializer.Serialize(value);
            SetString(key, json);
        }

        public T GetObject<T>(string key)
        {
            string json = GetString(key);
            return JsonSerializer.Deserialize<T>(json);
        }

        public void Subscribe<T>(string key, Action changedHandler)
        {
            // GetValueOrDefault gives null for a new key, and null plus a delegate is that
            // delegate, so the first subscription needs no special case.
            _changeHandlers[key] = _changeHandlers.GetValueOrDefault(key) + changedHandler;
        }

        public void Unsubscribe<T>(string key, Action changedHandler)
        {
            // Indexing throws KeyNotFoundException if the key was never subscribed.
            _changeHandlers[key] = _changeHandlers[key] - changedHandler;
        }

        private ConfigFile LoadConfig()
        {
            var config = new ConfigFile();
            // With no file yet the config starts empty, and the first save creates the file.
            if (!FileAccess.FileExists(_configPath))
                return config;

            var error = config.LoadEncryptedPass(_configPath, _encryptionKey);
            // On a load error the message is logged and the config object is still returned, so
            // callers carry on with it.
            if (error != Error.Ok)
                GD.PrintErr($"Failed to load encrypted config: {error}");

            return config;
        }

        private void SaveConfig(ConfigFile config)
        {
            var error = config.SaveEncryptedPass(_configPath, _encryptionKey);
            if (error != Error.Ok)
                GD.PrintErr($"Failed to save encrypted config: {error}");
        }
    }
}
