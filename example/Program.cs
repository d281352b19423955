// The start: does the host's part of Unity for the game's scripts. It makes the worlds (the
// operator's PC and the phones), loads the splash scene in each and runs them at 60 frames per
// simulated second while it reads typed commands, one a line, until quit or end of input.
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using DorneTix.Networking;
using EllaTo.EasterSquad;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    const string Usage = "usage: example [--server|--offline] [--phones N] [--lobby]";

    public static int Main(string[] args)
    {
        var mode = NetworkManager.NetworkMode.Host;
        bool offline = false, lobby = false;
        int phones = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--server") mode = NetworkManager.NetworkMode.Server;
            else if (args[i] == "--offline") offline = true;
            else if (args[i] == "--lobby") lobby = true;
            else if (args[i] == "--phones" && i + 1 < args.Length && int.TryParse(args[i + 1], out phones)) i++;
            else
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
        }
        Scenes.Register();
        Start("operator", mode, offline);
        for (int i = 1; i <= phones; i++) Start("phone" + i, lobby ? NetworkManager.NetworkMode.Lobby : NetworkManager.NetworkMode.Client, false);
        string line;
        while ((line = Console.ReadLine()) != null && Run(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
        {
        }
        return 0;
    }

    // A device: its world, how it connects, and the splash scene loaded.
    public static World Start(string name, NetworkManager.NetworkMode mode, bool offline)
    {
        var world = new World(name);
        var device = world.Service<Device>();
        device.mode = mode;
        device.offline = offline;
        world.LoadScene(0);
        return world;
    }

    // [world] press KEY..., hold KEY, release KEY, send OBJECT METHOD [ARG], aim PITCH YAW; wait SECONDS; quit.
    public static bool Run(string[] words)
    {
        if (words.Length == 0) return true;
        var world = World.All.FirstOrDefault(w => w.Name == words[0]);
        if (world != null) words = words.Skip(1).ToArray();
        else world = World.All[0];
        var command = words.FirstOrDefault();
        KeyCode[] keys;
        float seconds, pitch, yaw;
        if (command == "quit") return false;
        if (command == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            for (int frame = (int)Math.Round(seconds * 60); frame > 0; frame--)
            {
                World.StepAll(1f / 60);
                foreach (var w in World.All) Watch(w);
            }
        else if (command == "send" && (words.Length == 3 || words.Length == 4))
        {
            var previous = world.Enter();
            var target = GameObject.Find(words[1]);
            if (target == null) Console.WriteLine(world.Name + ": no active object " + words[1]);
            else target.SendMessage(words[2], words.Length == 4 ? words[3] : null);
            previous.Enter();
        }
        else if (command == "aim" && words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out pitch)
            && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out yaw))
        {
            // The Daydream controller's orientation, which aims a phone's gun.
            var previous = world.Enter();
            GvrControllerInput.Orientation = Quaternion.Euler(pitch, yaw, 0);
            previous.Enter();
        }
        else if ((command == "press" || command == "hold" || command == "release") && words.Length > 1 && TryKeys(words.Skip(1), out keys))
        {
            if (command == "press") world.Press(keys);
            else if (keys.Length == 1 && command == "hold") world.Hold(keys[0]);
            else if (keys.Length == 1) world.Release(keys[0]);
            else Console.WriteLine(command + " takes one key");
        }
        else Console.WriteLine("unknown command: " + string.Join(" ", words) + " (commands: [world] press KEY..., hold KEY, release KEY, send OBJECT METHOD [ARG], aim PITCH YAW; wait SECONDS; quit)");
        return true;
    }

    // The story's act is shown on the operator's console as it changes, as the game's own state says.
    static readonly Dictionary<World, (StoryManager story, StoryManager.GameAct act)> acts = new Dictionary<World, (StoryManager, StoryManager.GameAct)>();

    static void Watch(World world)
    {
        acts.TryGetValue(world, out var seen);
        if (seen.story == null)
        {
            var previous = world.Enter();
            seen = (Object.FindObjectOfType<StoryManager>(), StoryManager.GameAct.NONE);
            previous.Enter();
        }
        if (seen.story != null && seen.story.currentGameAct != seen.act)
        {
            seen.act = seen.story.currentGameAct;
            Console.WriteLine(world.Name + ": act " + seen.act + " at " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s");
        }
        acts[world] = seen;
    }

    static bool TryKeys(System.Collections.Generic.IEnumerable<string> names, out KeyCode[] keys)
    {
        // Names only: Enum.TryParse also takes numbers, which would make "1" Backspace.
        keys = names.Select(n => Enum.TryParse(n, true, out KeyCode k) && k.ToString().Equals(n, StringComparison.OrdinalIgnoreCase) ? k : KeyCode.None).ToArray();
        if (!keys.Contains(KeyCode.None)) return true;
        Console.WriteLine("unknown key: " + string.Join(" ", names) + " (keys: " + string.Join(" ", Enum.GetNames(typeof(KeyCode)).Skip(1)) + ")");
        return false;
    }
}
