/*
 * Base class for the scene tests: each test gets a fresh temporary working folder with console
 * output captured in log, and helpers build the scene, step frames and run text commands. Parallel
 * runs are disabled because the working folder and console are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test runs in its own temporary folder with the console captured.</summary>
public abstract class SceneTest : IDisposable
{
    readonly string oldDirectory = Directory.GetCurrentDirectory();
    readonly TextWriter oldOut = Console.Out;
    protected readonly StringWriter log = new StringWriter();
    protected Scene scene;

    protected SceneTest()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Console.SetOut(log);
    }

    /// <summary>Builds the example's scene with the network objects off unless named.</summary>
    protected Scene Build(params string[] network)
    {
        scene = Scene.Build();
        foreach (var name in new[] { "Server", "Twitch" })
        {
            // The Server and Twitch objects stay inactive unless a test names them.
            scene.Find(name).SetActive(network.Contains(name));
        }
        return scene;
    }

    /// <summary>Builds the scene and runs its first frame.</summary>
    protected Scene Start(params string[] network)
    {
        Build(network);
        Frames(1);
        return scene;
    }

    protected Scene Restart()
    {
        scene.Quit();
        return Start();
    }

    protected static void Frames(int count, float deltaTime = 1 / 60f)
    {
        for (int i = 0; i < count; i++)
        {
            Player.RunFrame(deltaTime);
        }
    }

    protected T Get<T>(string name) => scene.Find(name).GetComponent<T>();

    protected void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            // Handle returns how many frames the command needs, and those frames run before the
            // next line.
            Frames(scene.Handle(line));
        }
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    public virtual void Dispose()
    {
        // The scene quits before the console and folder are restored, so shutdown output still
        // lands in log.
        scene?.Quit();
        Console.SetOut(oldOut);
        Directory.SetCurrentDirectory(oldDirectory);
    }
}
