using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host's scenes as the program does and drives them with its typed commands.</summary>
public static class Play
{
    public static readonly List<string> Log = new List<string>();

    static Play()
    {
        Application.logMessageReceived += (message, stack, type) => Log.Add(type == LogType.Exception ? "Exception: " + message : message);
    }

    /// <summary>A fresh start of the program in that scene; a first launch unless prefs names a settings file.</summary>
    public static void Start(int scene, string prefs = null)
    {
        Engine.Reset();
        Log.Clear();
        if (prefs == null) File.Delete(prefs = Path.GetTempFileName());
        PlayerPrefs.path = prefs;
        Host.Start(scene);
    }

    /// <summary>From the menu into the game scene, as a player gets there.</summary>
    public static void Game()
    {
        Start(Scenes.Menu);
        Do("click Play", "wait 2.2");
    }

    public static void Do(params string[] commands)
    {
        foreach (var c in commands) Host.Execute(c);
    }

    public static T One<T>() where T : Object => Object.FindObjectOfType<T>();

    public static void NoExceptions() => Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
}
