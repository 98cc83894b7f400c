using UnityEngine;
using UnityEngine.UI;
using System;

public class Load : MonoBehaviour
{
    public Text console;

    void Start()
    {
        StartCoroutine(FakeConsole());
    }

    /// <summary>
    /// Startup sequence: greet, ask whether the server is open, then check the version, and only
    /// then allow login. Each failure ends the sequence with allowLaunch still false.
    /// </summary>
    System.Collections.IEnumerator FakeConsole()
    {
        yield return new WaitForSeconds(0.3f);
        console.text = DateTime.Now.ToString("[HH:mm:ss]") + " Bienvenue sur Shin Sekai Online CLASSIC\n";
        yield return new WaitForSeconds(0.2f);
        console.text += DateTime.Now.ToString("[HH:mm:ss]") + " Connexion au serveur du jeu...\n";

        // Waits for Ask to finish, so closed and failed are settled before they are read.
        yield return StartCoroutine(ServerOpen.Ask());
        if (ServerOpen.closed) {
            // The server is closed: don't check for an update,
            // and never open the login form.
            console.text += DateTime.Now.ToString("[HH:mm:ss]") + " <color=#DD0000>" + ServerOpen.message + "</color>\n";
            yield break;
        }
        // A closed server is handled above with its own message; this branch covers a failed
        // request or an invalid reply.
        if (ServerOpen.failed != "") {
            yield return Unreachable();
            yield break;
        }

        yield return new WaitForSeconds(1.2f);
        console.text += DateTime.Now.ToString("[HH:mm:ss]") + " Verification du launcher...\n";
        yield return new WaitForSeconds(1.2f);
        console.text += DateTime.Now.ToString("[HH:mm:ss]") + " Verification des fichiers du jeu...\n";

        yield return StartCoroutine(VersionCheck.Ask());
        if (VersionCheck.outOfDate) {
            console.text += DateTime.Now.ToString("[HH:mm:ss]") + " <color=#DD0000>Une nouvelle mise à jour est disponible pour Shin Sekai Online CLASSIC. Veuillez la télécharger pour continuer. Une nouvelle fenêtre va s'ouvrir.</color>\n";
            // Give the player a moment to read it before the page appears.
            yield return new WaitForSeconds(VersionCheck.OpenAfter);
            VersionCheck.Download();
            yield break;
        }
        if (VersionCheck.failed != "") {
            // We could not learn the current version, so we won't tell the
            // player the build is up to date either.
            yield return Unreachable();
            yield break;
        }

        yield return new WaitForSeconds(1f);
        // The only place login is enabled, so it only happens after both checks have passed.
        Launch.allowLaunch = true;
        console.text += DateTime.Now.ToString("[HH:mm:ss]") + " Vous pouvez vous connecter, amusez-vous bien!\n";

        yield return null;
    }

    // The backend is unreachable.
    System.Collections.IEnumerator Unreachable()
    {
        console.text += DateTime.Now.ToString("[HH:mm:ss]") + " <color=#DD0000>Impossible de contacter le serveur de Shin Sekai Online. Veuillez réessayer plus tard.</color>\n";
        yield return null;
    }
}
