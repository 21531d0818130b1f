using System;
using System.IO;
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

    /// <summary>Builds the example's scene, with the network objects off unless asked for, and runs a frame.</summary>
    protected Scene Start(bool network = false)
    {
        scene = Scene.Build();
        scene.Find("Server").SetActive(network);
        scene.Find("Twitch").SetActive(network);
        Frames(1);
        return scene;
    }

    protected Scene Restart(bool network = false)
    {
        scene.Quit();
        return Start(network);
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
            Frames(scene.Handle(line));
        }
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    public void Dispose()
    {
        scene?.Quit();
        Console.SetOut(oldOut);
        Directory.SetCurrentDirectory(oldDirectory);
    }
}
