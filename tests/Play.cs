// Drives the game through the host, as a player would: a fresh save folder per test, commands as typed lines.
using System;
using System.IO;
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

    public void Dispose()
    {
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
    }
}
