using System;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class CtfTests
    {
        readonly ITestOutputHelper o;
        public CtfTests(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Debug()
        {
            using var game = new Play(Scenes.Launcher);
            game.LogIn();
            Play.Run(3f);
            o.WriteLine($"pe={Globals.preventEverything} cm={Globals.canMove} chat={Chat.Typing} dlg={Dialog.Open} mm={MainMenu.Open} music={Music.Active}");
            Play.Hold(Key.LeftArrow, 1f);
            o.WriteLine(Play.Screen);
            lock (game.Log) foreach (var l in game.Log) o.WriteLine(l);
        }
    }
}
