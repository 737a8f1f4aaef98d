// Replacement of the Xamarin.Essentials package: preferences kept in a file under the app data
// folder.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Named values that survive a restart of the app.
    /// </summary>
    public static class Preferences
    {
        private static readonly AppDataStore Store = new AppDataStore("preferences.json");

        public static bool ContainsKey(string key)
        {
            return Store.Read(values => values.ContainsKey(key));
        }

        public static string Get(string key, string defaultValue)
        {
            return Get<string>(key, defaultValue);
        }

        public static bool Get(string key, bool defaultValue)
        {
            return Get<bool>(key, defaultValue);
        }

        public static void Set(string key, string value)
        {
            Store.Change(values => values[key] = value);
        }

        public static void Set(string key, bool value)
        {
            Store.Change(values => values[key] = value);
        }

        public static void Remove(string key)
        {
            Store.Change(values => values.Remove(key));
        }

        private static T Get<T>(string key, T defaultValue)
        {
            return Store.Read(values => values.TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue);
        }
    }
}
