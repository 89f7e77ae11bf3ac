using System;
using System.Collections.Generic;
using System.IO;
using Server;

namespace DerbyStart
{
    /// <summary>The host's settings: where PlayerPrefs are kept and where the servers' stand-in listens.</summary>
    public sealed class Settings
    {
        public string PrefsPath = "playerprefs.txt";
        public int ServerPort = 8765;
        public string ServerSettingsFile;
        /// <summary>The scene loaded first, as a Unity build takes the first scene of its list.</summary>
        public string FirstScene = Scenes.Boot;
        public List<string> ResourceRoots = new List<string>();
        /// <summary>Google Play Games refuses to sign the player in (sign-in=refused).</summary>
        public bool SignInRefused;

        public string ServerUrl { get { return "http://127.0.0.1:" + ServerPort + "/"; } }

        /// <summary>Reads key=value lines (prefs, server-port, server-settings, sign-in, first-scene); the game's Resources
        /// folders are found under src/ of the repository that holds this program.</summary>
        public static Settings Load(string file)
        {
            Settings s = new Settings();
            string repo = FindRepository();
            s.ServerSettingsFile = Path.Combine(repo, "start", "server-settings.txt");
            foreach (string dir in Directory.GetDirectories(Path.Combine(repo, "src"), "Resources", SearchOption.AllDirectories))
                s.ResourceRoots.Add(dir);
            foreach (KeyValuePair<string, string> setting in MakerServer.ReadSettings(file))
            {
                string key = setting.Key, value = setting.Value;
                if (key == "prefs") s.PrefsPath = value;
                else if (key == "server-port") s.ServerPort = int.Parse(value);
                else if (key == "server-settings") s.ServerSettingsFile = value;
                else if (key == "sign-in") s.SignInRefused = value == "refused";
                else if (key == "first-scene") s.FirstScene = value;
            }
            return s;
        }

        public static string FindRepository()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (string dir = Path.GetFullPath(start); dir != null; dir = Path.GetDirectoryName(dir))
                    if (File.Exists(Path.Combine(dir, "src", "Assembly-CSharp.csproj"))) return dir;
            throw new InvalidOperationException("The game's src/ folder was not found above " + AppContext.BaseDirectory);
        }
    }
}
