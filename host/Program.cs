// The start: plays the Unity player's part; `dotnet run --project host -- [--save DIR]`, then one command per line on standard input.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string save = Path.Combine(Directory.GetCurrentDirectory(), "save");
        for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--save") save = args[i + 1];
        var host = new GameHost();
        host.Start(save);
        string line;
        while (!Application.QuitRequested && (line = Console.In.ReadLine()) != null) host.Execute(line);
    }
}
