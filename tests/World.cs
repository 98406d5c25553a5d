using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A freshly entered world with a new local player; the plugin is added once per run, as the example adds it.
    /// What the plugin logs and the game prints is captured from the start of the world.
    /// </summary>
    public sealed class World : IDisposable
    {
        private static readonly string Root = Directory.CreateTempSubdirectory("staffs-tests-").FullName;
        private readonly StringWriter _out = new StringWriter();
        private readonly TextWriter _was = System.Console.Out;

        public Player Player { get; }

        public World()
        {
            System.Console.SetOut(_out);
            Host.Load(Root);
            Player = Host.Enter();
        }

        /// <summary>Runs the lines and returns what was printed while they ran.</summary>
        public string Run(params string[] lines)
        {
            int from = _out.GetStringBuilder().Length;
            foreach (string line in lines) { Host.Run(line); }
            return _out.ToString().Substring(from);
        }

        public string Log => _out.ToString();

        private readonly List<Action> _restore = new List<Action>();

        /// <summary>Sets a setting of the plugin's for this world alone, as an edit of its file would.</summary>
        public void Set<T>(string section, string key, T value)
        {
            BepInEx.Configuration.ConfigEntry<T> entry = Host.Plugin.Config.Bind(section, key, value, "");
            T was = entry.Value;
            entry.Value = value;
            _restore.Add(() => entry.Value = was);
        }

        public void Dispose()
        {
            for (int i = _restore.Count - 1; i >= 0; i--) { _restore[i](); }
            System.Console.SetOut(_was);
        }

        /// <summary>Starts the example host as its own process in a game folder, with these lines as its input.</summary>
        public static string Launch(string gameRoot, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location)
            {
                WorkingDirectory = gameRoot, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            };
            using Process process = Process.Start(start);
            foreach (string line in lines) { process.StandardInput.WriteLine(line); }
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
