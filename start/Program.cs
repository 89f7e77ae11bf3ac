using System;
using Server;
using UnityEngine.Internal;

namespace DerbyStart
{
    /// <summary>
    /// The start: hosts the servers' stand-in on loopback, boots the game, then runs one command a line from standard
    /// input, printing the screen after each. Arguments: [settings file] (default start/host.settings).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Settings settings = Settings.Load(args.Length > 0 ? args[0] : System.IO.Path.Combine(Settings.FindRepository(), "start", "host.settings"));
            MakerServer server = new MakerServer();
            server.Start(settings.ServerPort, settings.ServerSettingsFile);
            try
            {
                Game game = new Game(settings);
                game.Boot();
                string line;
                while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit") break;
                    Console.Write(game.Execute(line));
                }
                game.Quit();
            }
            finally
            {
                server.Stop();
            }
            return 0;
        }
    }
}
