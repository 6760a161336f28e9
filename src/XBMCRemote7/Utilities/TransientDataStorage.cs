/*
 * Stores values in the phone application service's state dictionary. No explicit save is made
 * here, unlike PersistentDataStorage. Reading a missing key gives default(T), and a stored value
 * of another type makes the cast throw. Writing adds a new key or overwrites an existing one.
 */
using Microsoft.Phone.Shell;

namespace XBMCRemote7.Utilities
{
    public class TransientDataStorage
    {
        public static T LoadSetting<T>(string key)
        {
            var settings = PhoneApplicationService.Current.State;

            if (settings.ContainsKey(key))
            {
                return (T)settings[key];
            }

            return default(T);
        }

        public static void SaveSetting<T>(string key, T value)
        {
            var settings = PhoneApplicationService.Current.State;

            if (settings.ContainsKey(key))
            {
                settings[key] = value;
            }
            else
            {
                settings.Add(key, value);
            }
        }
    }
}
