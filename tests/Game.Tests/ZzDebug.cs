using System;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests {
public class ZzDebug {
    readonly ITestOutputHelper o; public ZzDebug(ITestOutputHelper o) { this.o = o; }
    [Fact] public void Trace() {
        using var game = new Play();
        game.LogIn();
        string last = "";
        for (int i = 0; i < 300; i++) {
            string now = Scenes.Current + " g_map=" + Globals.g_map + " pe=" + CTFMatch.pendingEntrance + " carried=" + CarriedBody.Carried + " inst=" + (CTFMatch.State != null);
            if (now != last) { o.WriteLine(i + ": " + now); last = now; }
            Engine.Step(0.02f); System.Threading.Thread.Sleep(2);
        }
        lock (game.Log) foreach (var l in game.Log) o.WriteLine(l);
    }
}}
