using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Server;

namespace DerbyTests
{
    /// <summary>
    /// A run of the game as the start does it, in a load context of its own (so the game's static state is new),
    /// with its own PlayerPrefs file and the servers' stand-in serving the given settings.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        /// <summary>
        /// Assemblies loaded into each game's own context, searched in this order by Type. All
        /// others come from the default context, shared with the tests.
        /// </summary>
        private static readonly string[] own = { "Start", "Assembly-CSharp", "UnityEngine", "AwesomeEngine", "Sdk", "Server" };
        private readonly GameContext context = new GameContext();
        private readonly dynamic game;

        public MakerServer Server { get; private set; }
        public string Dir { get; private set; }

        /// <summary>Boots the game. Settings are the server's key=value lines; serverUp false leaves nothing listening;
        /// firstScene is the host's first-scene setting.</summary>
        public TestGame(string settings = "", bool serverUp = true, string dir = null, string firstScene = null)
        {
            // A fresh temporary folder unless one is passed. Restart passes Dir so the PlayerPrefs
            // file carries over.
            Dir = dir ?? Directory.CreateTempSubdirectory("derby").FullName;
            string settingsFile = Path.Combine(Dir, "server-settings.txt");
            File.WriteAllText(settingsFile, settings);
            Server = new MakerServer();
            Server.Start(0, settingsFile);
            // The port is read before any stop, so with serverUp false the game is pointed at a
            // port where nothing listens.
            int port = Server.Port;
            if (!serverUp) Server.Stop();

            Type settingsType = Type("DerbyStart.Settings");
            dynamic hostSettings = settingsType.GetMethod("Load").Invoke(null, new object[] { null });
            hostSettings.PrefsPath = Path.Combine(Dir, "playerprefs.txt");
            hostSettings.ServerPort = port;
            hostSettings.ServerSettingsFile = settingsFile;
            if (firstScene != null) hostSettings.FirstScene = firstScene;
            // Created through reflection because Game's type exists only inside this game's load
            // context.
            game = Activator.CreateInstance(Type("DerbyStart.Game"), new object[] { hostSettings });
            game.Boot();
        }

        /// <summary>The PlayerPrefs line of a player who has started the tutorial before, so it stays off.</summary>
        public const string TutorialStarted = "i\tTUTORIAL_STARTED\t1";

        /// <summary>A new device's folder whose PlayerPrefs file holds these lines (type, key and value by tabs).</summary>
        public static string Device(params string[] prefs)
        {
            string dir = Directory.CreateTempSubdirectory("derby").FullName;
            // Every line ends in a newline, and no lines give an empty PlayerPrefs file.
            File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), string.Concat(prefs.Select(p => p + "\n")));
            return dir;
        }

        /// <summary>A player who has started the tutorial before.</summary>
        public static TestGame Returning(string settings = "")
        {
            return new TestGame(settings, true, Device(TutorialStarted));
        }

        /// <summary>A player who has started the tutorial before, whose PlayerPrefs also hold these lines.</summary>
        public static TestGame Player(params string[] prefs)
        {
            // TutorialStarted goes first, then the given lines.
            return new TestGame("", true, Device(prefs.Prepend(TutorialStarted).ToArray()));
        }

        /// <summary>The next run on the same device, after this one is closed: the same PlayerPrefs file.</summary>
        public TestGame Restart(string settings = "", bool serverUp = true)
        {
            // The game quits before the server stops. The new run gets a new load context, so
            // statics start fresh while PlayerPrefs persist.
            game.Quit();
            Dispose();
            return new TestGame(settings, serverUp, Dir);
        }

        public Type Type(string name)
        {
            foreach (string assembly in own)
            {
                // Each name loads through this context, so the type comes from this game's copy;
                // the first assembly holding it wins.
                Type t = context.LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name);
                if (t != null) return t;
            }
            // Thrown when no assembly in own declares the name.
            throw new ArgumentException(name);
        }

        /// <summary>The live manager of the type of that name (its static Instance).</summary>
        public dynamic Instance(string type)
        {
            // FlattenHierarchy also finds a public static Instance declared on a base class.
            return Type(type).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        /// <summary>The game mode the GameModeManager runs.</summary>
        public dynamic GameMode { get { return Instance("AwesomeEngine.Gameplay.GameMode.GameModeManager").GameMode; } }

        /// <summary>Runs a command, as typed into the start; returns the screen it prints.</summary>
        public string Run(string command) { return game.Execute(command); }

        /// <summary>
        /// Looked up with exactly one string parameter, so the overload taking a default value is
        /// not chosen.
        /// </summary>
        public int PrefInt(string key) { return (int)Type("UnityEngine.PlayerPrefs").GetMethod("GetInt", new[] { typeof(string) }).Invoke(null, new object[] { key }); }
        public string PrefString(string key) { return (string)Type("UnityEngine.PlayerPrefs").GetMethod("GetString", new[] { typeof(string) }).Invoke(null, new object[] { key }); }

        /// <summary>What the game threw inside the loop (Unity logs it and goes on).</summary>
        public IList<Exception> Exceptions
        {
            get { return (IList<Exception>)Type("UnityEngine.Internal.Engine").GetField("Exceptions").GetValue(null); }
        }

        /// <summary>
        /// Stops only the server; the folder and its PlayerPrefs file stay on disk.
        /// </summary>
        public void Dispose() { Server.Stop(); }

        private sealed class GameContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                // Returning null hands the name to the default context: any name not in own, or an
                // own name with no dll beside the tests.
                return Array.IndexOf(own, name.Name) >= 0 && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
