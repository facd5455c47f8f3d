/*
 * Declares per-key local player settings storage for strings and typed objects, with key checks,
 * deletion, and change handlers subscribed per key and type.
 */
using System;

namespace Syvelio.Settings.Player;

public interface ILocalPlayerSettingsService
{
    void SetString(string key, string value);

    string GetString(string key);

    bool HasKey(string key);

    void DeleteKey(string key);

    void SetObject<T>(string key, T value);

    T GetObject<T>(string key);

    void Subscribe<T>(string key, Action changedHandler);

    void Unsubscribe<T>(string key, Action changedHandler);
}
