// Stand-in for the game Valheim's console: Terminal (its commands), Console and Localization
// (plain stand-in: devcommands, spawn, help and every registered command; see README).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>The game's command line: a table of commands every terminal runs.</summary>
public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        /// <summary>The words of the line; Args[0] is the command itself.</summary>
        public string[] Args;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            Context = context;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public int Length => Args.Length;

        public string this[int i] => Args[i];
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        private readonly ConsoleEvent m_action;

        /// <summary>Registers itself in Terminal.commands under its (lowercased) name.</summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command;
            Description = description;
            IsCheat = isCheat;
            m_action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(ConsoleEventArgs args)
        {
            m_action?.Invoke(args);
        }
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    static Terminal()
    {
        new ConsoleCommand("help", "lists the commands", args =>
        {
            foreach (ConsoleCommand command in commands.Values)
            {
                args.Context.Print(command.Command + " - " + command.Description);
            }
        });
        new ConsoleCommand("devcommands", "switches the cheats on or off", args =>
        {
            if (args.Context is Console console)
            {
                console.m_cheat = !console.m_cheat;
                args.Context.Print("Dev commands: " + console.m_cheat);
            }
        });
        new ConsoleCommand("spawn", "spawn <prefab> [count] [level]: puts creatures or things in front of you", Spawn, true);
    }

    /// <summary>Writes a line to the terminal's output.</summary>
    public virtual void Print(string text)
    {
        System.Console.Out.WriteLine(text);
    }

    public virtual bool IsCheatsEnabled()
    {
        return false;
    }

    /// <summary>Runs one line: its first word names the command.</summary>
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        ConsoleEventArgs args = new ConsoleEventArgs(text ?? "", this);
        if (args.Length == 0)
        {
            return;
        }
        if (!commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand command))
        {
            if (!silentFail)
            {
                Print("Unknown command: " + args[0]);
            }
            return;
        }
        if (command.IsCheat && !skipAllowedCheck && !IsCheatsEnabled())
        {
            Print("'" + command.Command + "' is a cheat: type 'devcommands' first.");
            return;
        }
        command.RunAction(args);
    }

    private static void Spawn(ConsoleEventArgs args)
    {
        if (args.Length < 2)
        {
            args.Context.Print("spawn <prefab> [count] [level]");
            return;
        }
        Player player = Player.m_localPlayer;
        GameObject prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(args[1]) : null;
        if (!player || !prefab)
        {
            args.Context.Print(!player ? "There is no player to spawn at." : "Missing object " + args[1]);
            return;
        }
        int count = args.Length > 2 && int.TryParse(args[2], out int c) ? Mathf.Max(1, c) : 1;
        int level = args.Length > 3 && int.TryParse(args[3], out int l) ? Mathf.Max(1, l) : 1;
        Vector3 front = player.transform.position + player.transform.forward * 2f + Vector3.up;
        for (int i = 0; i < count; i++)
        {
            // One in front, the rest round it.
            float bearing = 2f * Mathf.PI * i / count;
            Vector3 at = front + (count > 1 ? new Vector3(Mathf.Cos(bearing), 0f, Mathf.Sin(bearing)) * (0.5f + 0.3f * count) : Vector3.zero);
            // What has no body to fall (a sapling, a rock) is put on the ground.
            if (!prefab.GetComponent<Rigidbody>() && ZoneSystem.instance) { at.y = ZoneSystem.instance.GetSolidHeight(at); }
            GameObject spawned = Instantiate(prefab, at, Quaternion.LookRotation(-player.transform.forward));
            Character character = spawned.GetComponent<Character>();
            if (character && level > 1)
            {
                character.SetLevel(level);
            }
        }
        args.Context.Print("Spawning object " + prefab.name);
    }
}

/// <summary>The game console: its lines are printed as "[console] text".</summary>
public class Console : Terminal
{
    public static Console instance;

    public bool m_cheat;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public override void Print(string text)
    {
        System.Console.Out.WriteLine("[console] " + text);
    }

    public override bool IsCheatsEnabled()
    {
        return m_cheat;
    }
}

/// <summary>The words of the game's text tokens ("$item_…" → what the player reads).</summary>
public class Localization
{
    private static Localization s_instance;

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance => s_instance ?? (s_instance = new Localization());

    /// <summary>Adds or replaces the word for a key, given with or without its "$".</summary>
    public void AddWord(string key, string value)
    {
        m_words[key.TrimStart('$')] = value;
    }

    /// <summary>Replaces each "$token" that has a word; unknown tokens stay as written.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0)
        {
            return text;
        }
        StringBuilder result = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] != '$')
            {
                result.Append(text[i++]);
                continue;
            }
            int end = i + 1;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
            {
                end++;
            }
            string token = text.Substring(i + 1, end - i - 1);
            result.Append(token.Length > 0 && m_words.TryGetValue(token, out string word) ? word : text.Substring(i, end - i));
            i = end;
        }
        return result.ToString();
    }
}
