/*
 * Answers setting lookups by key from two sources in turn: the FuseSDK game configuration, used
 * only when a non-empty PlayerPrefs flag was found at awake, and then PlayerPrefs. At awake the
 * entries of the assigned database are copied into PlayerPrefs without overwriting values already
 * stored. They are also kept in memory as the fallback defaults that the one-argument GetInt uses.
 */
using AwesomeEngine.Core.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Management.Settings
{
    public class SettingsManager : Manager<SettingsManager>
    {
        #region Fields

        public SettingsDatabase SettingsDatabase;

        private bool useFuse;
        private Dictionary<string, string> defaultSettings;

        #endregion
        #region Methods

        protected override void AwakeManager()
        {
            // Any non-empty stored text enables the remote source, even "0"; a missing key yields
            // the empty default and disables it. The flag is read only here, so later changes to
            // it are not seen.
            this.useFuse = PlayerPrefs.GetString("sf-fuse-enabled", string.Empty).Length > 0;
            this.LoadSettings();
        }

        private void LoadSettings()
        {
            this.defaultSettings = new Dictionary<string, string>();
            for (int i = 0; i < this.SettingsDatabase.Settings.Count; i++)
            {
                DatabaseEntry entry = this.SettingsDatabase.Settings[i];
                this.defaultSettings[entry.Key] = entry.Value;
                // Passing false keeps values the player already saved. With duplicate database
                // keys, PlayerPrefs keeps the first value while the defaults keep the last.
                this.AddSetting(entry.Key, entry.Value, false);
            }
        }

        public string GetString(string key, string defaultValue)
        {
            string result;
            if (this.TryGetSetting(key, out result))
                return result;
            return defaultValue;
        }

        public int GetInt(string key)
        {
            string defaultText;
            int defaultValue;

            // Example: a database value of "5" with nothing stored returns 5; an unparsable
            // database value such as "abc" falls back to 0.
            if (this.defaultSettings.TryGetValue(key, out defaultText) && int.TryParse(defaultText, out defaultValue))
                return this.GetInt(key, defaultValue);

            return this.GetInt(key, 0);
        }

        public int GetInt(string key, int defaultValue)
        {
            string value;
            if (this.TryGetSetting(key, out value))
            {
                int result;
                if (int.TryParse(value, out result))
                {
                    return result;
                }
                // A stored "abc" with a default of 3 logs this warning and returns 3.
                Debug.LogWarning("Could not parse setting value \"" + value + "\" for key \"" + key + "\".");
            }
            return defaultValue;
        }

        public bool HasSetting(string key)
        {
            string result;
            if (this.TryGetSetting(key, out result))
            {
                return true;
            }
            return false;
        }

        private bool TryGetSetting(string key, out string value)
        {
            // A remote value wins over PlayerPrefs; an empty remote value counts as absent and
            // falls through.
            if (this.TryGetFuseSetting(key, out value))
            {
                return true;
            }
            if (PlayerPrefs.HasKey(key))
            {
                value = PlayerPrefs.GetString (key);
                return true;
            }
            return false;
        }

        private bool TryGetFuseSetting(string key, out string value)
        {
            if (!this.useFuse)
            {
                value = null;
                return false;
            }
            value = FuseSDK.GetGameConfigurationValue(key);
            return value != null && value.Length > 0;
        }

        public void AddSetting(string key, string value)
        {
            this.AddSetting(key, value, true);
        }

        public void AddSetting(string key, string value, bool overwrite)
        {
            if (!PlayerPrefs.HasKey(key) || overwrite)
            {
                PlayerPrefs.SetString(key, value);
            }
        }

        #endregion
    }
}
