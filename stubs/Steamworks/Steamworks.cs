// Stand-in for Facepunch.Steamworks (namespaces Steamworks, Steamworks.Data): offline sign-in, stats and achievements kept in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;
using UnityEngine;

namespace Steamworks
{
    // Everything the platform remembers during a session; cleared on EngineLoop.Reset.
    static class SteamState
    {
        public static bool initialized;
        public static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        public static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        public static readonly HashSet<string> achievements = new HashSet<string>();
        public static readonly HashSet<uint> subscribedApps = new HashSet<uint>();

        static SteamState()
        {
            EngineLoop.OnReset += () => { initialized = false; intStats.Clear(); floatStats.Clear(); achievements.Clear(); subscribedApps.Clear(); };
        }
    }

    public struct SteamId
    {
        public ulong Value;
        public static implicit operator ulong(SteamId id) => id.Value;
        public override string ToString() => Value.ToString();
    }

    public static class SteamClient
    {
        /// <summary>
        /// Always false. Facepunch's version asks Steam whether the game must relaunch through the
        /// client.
        /// </summary>
        public static bool RestartAppIfNecessary(uint appid) => false;

        /// <summary>
        /// Never fails for want of a running Steam client, unlike Facepunch's; only a second Init
        /// throws.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (SteamState.initialized) throw new Exception("Calling SteamClient.Init but is already initialized");
            SteamState.initialized = true;
        }

        public static void RunCallbacks() { }

        public static void Shutdown() { SteamState.initialized = false; }

        /// <summary>
        /// The name and SteamId are fixed, not the signed-in user's.
        /// </summary>
        public static string Name => "Player";

        public static SteamId SteamId => new SteamId { Value = 1 };
    }

    public static class SteamUserStats
    {
        /// <summary>
        /// Any name is stored and true returned; int and float stats under one name are kept apart.
        /// </summary>
        public static bool SetStat(string name, int value) { SteamState.intStats[name] = value; return true; }

        public static bool SetStat(string name, float value) { SteamState.floatStats[name] = value; return true; }

        public static bool AddStat(string name, int amount = 1) { return SetStat(name, GetStatInt(name) + amount); }

        public static bool AddStat(string name, float amount = 1.0f) { return SetStat(name, GetStatFloat(name) + amount); }

        public static int GetStatInt(string name) => SteamState.intStats.TryGetValue(name, out int v) ? v : 0;

        public static float GetStatFloat(string name) => SteamState.floatStats.TryGetValue(name, out float v) ? v : 0f;

        public static bool StoreStats() => true;
    }

    public static class SteamApps
    {
        // The player owns no other app unless a test says so.
        public static bool IsSubscribedToApp(uint appid) => SteamState.subscribedApps.Contains(appid);

        // Stand-in only: lets a test give the player an app.
        public static void SetSubscribedForTest(uint appid, bool subscribed)
        {
            if (subscribed) SteamState.subscribedApps.Add(appid); else SteamState.subscribedApps.Remove(appid);
        }
    }

    public static class SteamFriends
    {
        // No avatar.
        public static Task<Image?> GetLargeAvatarAsync(SteamId steamid) => Task.FromResult<Image?>(null);
    }
}

namespace Steamworks.Data
{
    public struct Achievement
    {
        public string Identifier;

        public Achievement(string name) { Identifier = name; }

        public bool State => SteamState.achievements.Contains(Identifier);

        /// <summary>
        /// apply is ignored and nothing reaches a server.
        /// </summary>
        public bool Trigger(bool apply = true) { SteamState.achievements.Add(Identifier); return true; }

        public bool Clear() { SteamState.achievements.Remove(Identifier); return true; }
    }

    public struct Color
    {
        public byte r, g, b, a;
    }

    public struct Image
    {
        public uint Width, Height;
        public byte[] Data;

        public Color GetPixel(int x, int y)
        {
            int i = (y * (int)Width + x) * 4;
            return new Color { r = Data[i], g = Data[i + 1], b = Data[i + 2], a = Data[i + 3] };
        }
    }
}
