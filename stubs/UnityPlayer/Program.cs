// The host's command line: UnityPlayer.exe [scene] [--data <folder>]
// The scene is Main (the game) by default; scenes joined by '+' are loaded together; --data is where the game keeps its saves (Application.persistentDataPath).
// Commands are read from standard input, one a line (see Host.cs); the end of the input quits.
using System;

namespace UnityPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "Main", data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else scene = args[i];
            }
            Host host = new Host();
            host.start(scene, data);
            string line;
            while (!host.quit && (line = Console.ReadLine()) != null)
            {
                Console.Write(host.run(line));
                Console.Out.Flush();
            }
            host.run("quit");
            return 0;
        }
    }
}
