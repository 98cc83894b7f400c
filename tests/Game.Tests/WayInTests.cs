// The way in: start-up checks, login, the login queue and character creation.
using System;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests of the start of the game, read through the text of the launcher's console.
    /// </summary>
    public class WayInTests
    {
        /// <summary>
        /// The console text that every check below searches.
        /// </summary>
        static string Console() => GameObject.Find("/Canvas/Console").GetComponent<Text>().text;

        static bool Said(string text) => Console().Contains(text);

        [Fact]
        public void OpenAndCurrentServerAllowsLogin()
        {
            using var game = new Play();
            // Polls the console for the line an open server of the current version gives, after
            // which login is allowed.
            Assert.True(Play.Until(() => Said("Vous pouvez vous connecter, amusez-vous bien!")));
            Assert.Contains("Bienvenue", Console());
            Assert.True(Launch.allowLaunch);
        }

        [Fact]
        public void ClosedServerShowsItsMessageAndNoLogin()
        {
            using var game = new Play();
            // Closes the server in its live data before the client asks: the client shows the
            // server's message and stops there.
            game.Server.Data["open"]["opened"] = 0;
            Assert.True(Play.Until(() => Said("<color=#DD0000>Le serveur est ouvert.</color>")));
            // 5 more seconds show that login stays off and no verification step begins.
            Play.Run(5f);
            Assert.False(Launch.allowLaunch);
            Assert.DoesNotContain("Verification", Console());
        }

        [Fact]
        public void OutdatedBuildOpensTheLatestArchive()
        {
            using var game = new Play();
            // A newer latest version than the build makes the client open the archive for it,
            // whose URL ends with that version.
            game.Server.Data["latest"] = "1.0.2";
            Assert.True(Play.Until(() => Engine.OpenedUrls.Count > 0));
            Assert.Contains("Une nouvelle mise à jour est disponible", Console());
            Assert.EndsWith("_1.0.2.zip", Engine.OpenedUrls[0]);
            Assert.False(Launch.allowLaunch);
        }

        [Fact]
        public void UnreachableServerIsSaid()
        {
            // Points the client at an address where the test starts no server, and withServer
            // false starts none either.
            Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");
            using var game = new Play(withServer: false);
            Assert.True(Play.Until(() => Said("Impossible de contacter le serveur")));
            Assert.False(Launch.allowLaunch);
        }

        [Fact]
        public void LoginTakesAnAccountWithACharacterToItsMap()
        {
            using var game = new Play();
            game.LogIn();
            Assert.Equal("Scenes/World/Vesparae/Western Noxiromel/Namia/INN_2", Scenes.Current);
            Assert.Equal("Aria", Globals.nickname);
            Assert.Equal(250, Globals.kimas);
            Assert.Equal("Elfe-Femme", Globals.race);
            Assert.Equal(62, Globals.maxHP);
        }

        [Fact]
        public void RefusedLoginIsShownAndASecondTryWorks()
        {
            using var game = new Play();
            Play.FillLogin("Aria", "wrong");
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");   // the network drops
            // With the network gone the attempt first blocks login, then the failure gives it
            // back.
            Play.Press(Key.Enter);
            Assert.False(Launch.allowLaunch);
            Assert.True(Play.Until(() => Launch.allowLaunch));
            Environment.SetEnvironmentVariable("GAME_SERVER", server);
            Play.Press(Key.Enter);
            Assert.True(Play.Until(() => Said("<color=#DD0000>Mot de passe incorrect.</color>")));
            Assert.True(Play.Until(() => Launch.allowLaunch));
            // Five backspaces remove "wrong".
            Play.Press(Key.Backspace); Play.Press(Key.Backspace); Play.Press(Key.Backspace); Play.Press(Key.Backspace); Play.Press(Key.Backspace);
            Play.Type("aria123");
            // The seven-letter password shows as seven stars.
            Assert.Equal("*******", GameObject.Find("/Canvas/Pass/Text").GetComponent<Text>().text);
            Play.Press(Key.Enter);
            Assert.True(Play.Until(() => Said("Connexion en cours...")));
            Assert.True(Play.Until(() => GameObject.Find("/Player") != null));
        }

        [Fact]
        public void ACharacterThatCannotBeFetchedQuits()
        {
            using var game = new Play();
            Play.FillLogin("Aria", "aria123");
            Play.Press(Key.Enter);
            Assert.True(Play.Until(() => Said("Connexion en cours...")));
            // Cutting the server once login is under way makes the character fetch fail; the game
            // quits while still on the queue scene.
            Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");
            Assert.True(Play.Until(() => Engine.Quit));
            Assert.Equal("LoginQueue", Scenes.Current);
        }

        [Fact]
        public void EmptyNameIsRefused()
        {
            using var game = new Play();
            Assert.True(Play.Until(() => Launch.allowLaunch));
            GameObject.Find("/Canvas/Connexion");
            // Clicks Connexion with the fields left empty.
            Program.Click("/Canvas/Connexion");
            Assert.True(Play.Until(() => Said("Veuillez remplir tous les champs.")));
            Assert.Equal("Launcher", Scenes.Current);
        }

        [Fact]
        public void NewAccountCreatesItsCharacterAndArrivesAtTheInn()
        {
            using var game = new Play();
            game.LogIn("Novice", "novice123");
            Assert.Equal("Scenes/CharacterCreation", Scenes.Current);
            Play.Run(1.6f);
            Play.Press(Key.RightArrow);                    // race 2
            Play.Press(Key.RightArrow);                    // race 3: Elfe-Homme
            Play.Press(Key.DownArrow);
            Play.Press(Key.LeftArrow);                     // hairstyle 58
            Assert.True(GameObject.Find("/Canvas/Elfe") != null);
            // The preview sprite "58_7" shows hairstyle 58.
            Assert.Equal("58_7", GameObject.Find("/Canvas/PreviewHairstyle").GetComponent<Image>().sprite.name);
            Play.Press(Key.DownArrow);
            Play.Press(Key.Space);
            Assert.True(Play.Until(() => GameObject.Find("/Player") != null));
            Assert.Equal("Scenes/World/Vesparae/Western Noxiromel/Namia/INN_2", Scenes.Current);
            Assert.Equal("Elfe-Homme", Globals.race);
            Assert.Equal(58, Globals.skin_hairstyle);
            Assert.Equal("Novice", Globals.nickname);
        }
    }
}
