using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// The example host: loads the plugin as BepInEx does, enters a world, then runs the lines of standard
    /// input (or of the script file named as the first argument) until they end. The settings file is written
    /// under the current folder, in BepInEx/config.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Host.Load(Directory.GetCurrentDirectory());
            Host.Enter();
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : System.Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                System.Console.WriteLine("> " + line);
                try { Host.Run(line); }
                catch (Exception e) { System.Console.WriteLine("[host] " + e.Message); }
            }
        }
    }
}
