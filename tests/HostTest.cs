using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using Xunit;

// The scene, the network and the settings are one per process, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds its scenes through the start's own wiring (Scenes, Commands), with Steam signed
/// in, the placeholder Resources and an empty server folder of its own.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected const string SteamId = "76561190000000001";
    protected static readonly string Repository = FindRepository();
    protected readonly string ServerData = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid());

    protected HostTest()
    {
        Environment.SetEnvironmentVariable("RESOURCES_ROOT", Path.Combine(Repository, "Assets", "Resources"));
        Environment.SetEnvironmentVariable("SERVER_DATA", ServerData);
        Environment.SetEnvironmentVariable("STEAM_USER", "Tester");
        Environment.SetEnvironmentVariable("STEAM_ID", SteamId);
    }

    static string FindRepository()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "Game.slnx")))
        {
            folder = Path.GetDirectoryName(folder);
        }
        return folder;
    }

    /// <summary>
    /// The lobby as the start builds it, after its first frame.
    /// </summary>
    protected static void StartLobby()
    {
        Scenes.StartLobby();
        Frames(1);
    }

    protected void SaveCharacters(params string[] characters)
    {
        Directory.CreateDirectory(ServerData);
        File.WriteAllLines(Path.Combine(ServerData, SteamId + ".txt"), characters);
    }

    /// <summary>
    /// Moves the last connection attempt five seconds back, as if they had passed.
    /// </summary>
    protected static void PassFiveSeconds()
    {
        typeof(SteamManagement).GetField("lastAttempt", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(Find<SteamManagement>("SteamManagement"), DateTime.Now.AddSeconds(-5));
    }

    /// <summary>
    /// The lobby with these characters saved for the account, once the client has connected.
    /// </summary>
    protected void ConnectWith(params string[] characters)
    {
        SaveCharacters(characters);
        StartLobby();
        PassFiveSeconds();
        Frames(5);
    }

    protected static string Run(params string[] lines)
    {
        return string.Concat(lines.Select(Commands.Execute));
    }

    protected static void Frames(int count, float deltaTime = Commands.FrameTime)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.RunFrame(deltaTime);
        }
    }

    protected static T Find<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    protected static GameObject[] Active(string name)
    {
        return EngineHost.ActiveObjects().Where(gameObject => gameObject.name == name).ToArray();
    }

    protected static string Text(string name)
    {
        return Find<UnityEngine.UI.Text>(name).text;
    }

    /// <summary>
    /// What the action prints to the console.
    /// </summary>
    protected static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter captured = new StringWriter();
        Console.SetOut(captured);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return captured.ToString();
    }

    public void Dispose()
    {
        EngineHost.ClearScene();
        NetworkClient.Shutdown();
        NetworkServer.Shutdown();
        if (Directory.Exists(ServerData))
        {
            Directory.Delete(ServerData, true);
        }
    }
}
