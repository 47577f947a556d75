// Drives the game through the host, as a player would: a fresh save folder per test, commands as typed lines.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Play : IDisposable
{
    public readonly StringWriter Output = new StringWriter();
    public readonly GameHost Host;
    public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public Play()
    {
        Host = new GameHost(Output);
        Host.Start(SaveDir);
    }

    // Runs the lines and returns what they printed.
    public string Do(params string[] lines)
    {
        int from = Output.GetStringBuilder().Length;
        foreach (var line in lines) Host.Execute(line);
        return Output.ToString().Substring(from);
    }

    // "Type[i]": how a host line names this object (the i-th active object of its type).
    public static string At(Component c) => c.GetType().Name + "[" + Array.IndexOf(Object.FindObjectsOfType(c.GetType()).OrderBy(o => o.GetInstanceID()).ToArray(), c) + "]";

    // Clicks each reward of an open chest (of a discover reward, its first option) until none is left.
    public void TakeAll()
    {
        var chest = TreasureChest.instance;
        for (int n = 0; n < 8; n++)
        {
            var reward = chest.RewardSlots.FirstOrDefault(r => r.gameObject.activeSelf && r.ThisButton.interactable);
            if (reward == null) return;
            Do(At(reward) + ".ThisWasClicked");
            if (chest.DiscoverBackground.activeSelf) Do(At(chest.DiscoverSlots[0]) + ".ThisWasClicked");
        }
    }

    public void Dispose()
    {
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
    }
}
