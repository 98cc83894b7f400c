// Test harness: runs the scripts as the host joins them (its scene builders, the engine stand-in
// stepped by hand, a fresh server stand-in on a loopback port for each test).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class Play : IDisposable
    {
        public readonly GameServer.Server Server;
        public readonly List<string> Log = new List<string>();

        /// <summary>A new game on a new server, or, without one, on whatever GAME_SERVER names.</summary>
        public Play(string scene = Scenes.Launcher, bool withServer = true)
        {
            ResetStatics();
            if (withServer)
            {
                Server = GameServer.Server.Start();
                Environment.SetEnvironmentVariable("GAME_SERVER", Server.Address);
            }
            Engine.Reset();
            Engine.LogLine = line => { lock (Log) Log.Add(line); };
            Engine.SceneBuilder = Scenes.Build;
            Engine.Boot(scene, typeof(Globals).Assembly);
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Server != null) Server.Stop();
        }

        /// <summary>Steps frames until the condition holds; false after `seconds` of real time.</summary>
        public static bool Until(Func<bool> done, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Engine.Step(0.02f);
                Thread.Sleep(1);
            }
            return true;
        }

        public static void Run(float seconds) { Engine.Run(seconds); }

        public static void Press(Key key) { Engine.Press(key); Engine.Step(0.02f); Engine.Step(0.02f); }

        public static void Hold(Key key, float seconds) { Engine.KeyDown(key); Engine.Run(seconds); Engine.KeyUp(key); Engine.Step(0.02f); }

        public static void Type(string text) { Engine.Type(text); Engine.Step(0.02f); }

        public static string Screen => Program.Screen();

        /// <summary>Launcher to world: waits for the checks, logs in, and waits for the map.</summary>
        public void LogIn(string name = "Aria", string password = "aria123")
        {
            FillLogin(name, password);
            Press(Key.Enter);
            Assert.True(Until(() => Scenes.Current.StartsWith("Scenes/") && GameObject.Find("/Player") != null
                || Scenes.Current == "Scenes/CharacterCreation"), "no map after the login");
        }

        /// <summary>Waits for the launcher's checks and types the name and password, without sending them.</summary>
        public static void FillLogin(string name, string password)
        {
            Assert.True(Until(() => Launch.allowLaunch), "the launcher never allowed a login");
            Engine.Press(Key.Tab); Engine.Step(0.02f);
            Type(name);
            Engine.Press(Key.Tab); Engine.Step(0.02f);
            Type(password);
        }

        // The scripts keep their state in statics; each test starts from their first values.
        static readonly Dictionary<FieldInfo, object> first = new Dictionary<FieldInfo, object>();
        static readonly HashSet<FieldInfo> emptyCollections = new HashSet<FieldInfo>();

        static void ResetStatics()
        {
            if (first.Count == 0)
            {
                foreach (var type in typeof(Globals).Assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters) continue;
                    foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.IsLiteral) continue;
                        var value = f.GetValue(null);
                        if (!f.IsInitOnly) first[f] = value;
                        if (value is ICollection c && c.Count == 0 && !(value is Array)) emptyCollections.Add(f);
                    }
                }
            }
            foreach (var kv in first) kv.Key.SetValue(null, kv.Value);
            foreach (var f in emptyCollections)
            {
                var value = f.GetValue(null);
                if (value != null) value.GetType().GetMethod("Clear", System.Type.EmptyTypes)?.Invoke(value, null);
            }
            foreach (var p in new[] { "Typing" })
            {
                var prop = typeof(Chat).GetProperty(p, BindingFlags.Static | BindingFlags.Public);
                prop?.SetValue(null, false);
            }
        }
    }
}
