// Stand-in for the Unity player: the console program that starts the project and reads its commands.
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        private const string Usage = "usage: dotnet run --project stubs/Player -- [--data DIR] [--scene NAME] [SCRIPT]";

        // Commands come from SCRIPT or standard input, one a line ('#' starts a comment), each echoed as "> line".
        // A command that cannot be carried out prints [error] and ends the player with exit code 1.
        public static int Main(string[] args)
        {
            string data = "data";
            string scene = null;
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if ((args[i] == "--data" || args[i] == "--scene") && i + 1 < args.Length)
                {
                    if (args[i] == "--data")
                    {
                        data = args[++i];
                    }
                    else
                    {
                        scene = args[++i];
                    }
                }
                else if (script == null && !args[i].StartsWith("--"))
                {
                    script = args[i];
                }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            if (script != null && !File.Exists(script))
            {
                Console.Error.WriteLine("no script " + script);
                return 2;
            }
            using TextReader input = script == null ? Console.In : File.OpenText(script);
            try
            {
                Runner.Start(data, scene);
                string line;
                while (!Runner.Quitted && (line = input.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line != "" && !line.StartsWith("#"))
                    {
                        Console.Out.WriteLine("> " + line);
                        Runner.Execute(line);
                    }
                }
            }
            catch (CommandException e)
            {
                Console.Out.WriteLine("[error] " + e.Message);
                Runner.Quit();
                return 1;
            }
            Runner.Quit();
            return 0;
        }
    }
}
