// Test driver: worlds built as the start builds them, stepped in simulated time, one test at a time.
using System;
using System.IO;
using System.Linq;
using DorneTix.Networking;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    // Fresh worlds and an empty server: the operator, then phones, each in the game scene.
    public static World Start(NetworkManager.NetworkMode mode = NetworkManager.NetworkMode.Host, int phones = 0, bool lobby = false, bool offline = false, int seed = 1)
    {
        World.Reset();
        Scenes.Register();
        UnityEngine.Random.InitState(seed);
        var phoneMode = lobby ? NetworkManager.NetworkMode.Lobby : NetworkManager.NetworkMode.Client;
        foreach (var world in new[] { Program.Start("operator", mode, offline) }.Concat(Enumerable.Range(1, phones).Select(i => Program.Start("phone" + i, phoneMode, false))).ToArray())
            world.LoadScene(2);
        return World.All[0];
    }

    public static World Operator { get { return World.All[0]; } }

    public static World Phone(int number)
    {
        return World.All[number];
    }

    public static void Run(float seconds)
    {
        for (int frame = (int)Math.Round(seconds * 60); frame > 0; frame--) World.StepAll(1f / 60);
    }

    // Runs until the condition holds (checked each frame), at most maxSeconds; says whether it held.
    public static bool RunUntil(Func<bool> condition, float maxSeconds = 60)
    {
        for (int frame = (int)Math.Round(maxSeconds * 60); frame > 0; frame--)
        {
            if (condition()) return true;
            World.StepAll(1f / 60);
        }
        return condition();
    }

    public static T In<T>(this World world, Func<T> code)
    {
        var previous = world.Enter();
        try { return code(); }
        finally { previous.Enter(); }
    }

    public static void In(this World world, Action code)
    {
        world.In(() => { code(); return 0; });
    }

    public static T Find<T>(this World world) where T : Object
    {
        return world.In(() => Object.FindObjectOfType<T>());
    }

    public static T[] FindAll<T>(this World world) where T : Object
    {
        return world.In(() => Object.FindObjectsOfType<T>());
    }

    // An object of the scene by name, inactive ones too.
    public static GameObject Named(this World world, string name)
    {
        return world.Objects.First(go => go.name == name);
    }

    // What the worlds print while the code runs.
    public static string Output(Action code)
    {
        var previous = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { code(); }
        finally { Console.SetOut(previous); }
        return writer.ToString();
    }
}
