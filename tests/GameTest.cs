using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Engine state is one static world, as in Unity: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new play session for each test, with the game's scenes registered and the log captured.</summary>
public abstract class GameTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected GameTest()
    {
        Engine.Reset();
        Scenes.Register();
        UnityEngine.Random.InitState(7);
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Engine.Quit();
        Console.SetOut(console);
    }

    protected static GameObject Find(string name) => Engine.Objects().First(g => g.name == name);
    protected static T Find<T>(string name) => Find(name).GetComponent<T>();
    protected static string Scene => SceneManager.GetActiveScene().name;
    protected int Count(string text) => log.ToString().Split(text).Length - 1;

    /// <summary>Opens a scene and runs its first frame.</summary>
    protected static void Open(string scene)
    {
        Engine.Open(scene);
        Engine.Run(1);
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    /// <summary>Breaks a robot of the scene into the one issue given.</summary>
    protected static BreakAfterTime Break(string robot, BreakAfterTime.MentalIssue issue)
    {
        var breaks = Find<BreakAfterTime>(robot);
        breaks.issues.Clear();
        breaks.issues.Add(new BreakAfterTime.IssueConfig { issue = issue, chance = 1 });
        breaks.Break();
        return breaks;
    }
}
