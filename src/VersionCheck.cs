using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// Whether this launcher is the build the site wants the players to have.
public static class VersionCheck
{
    // The archive of a given version; {0} is that version.
    public const string DownloadUrl = "https://www.game-portal.example/files/OBVORIO_Classic_{0}.zip";

    // The player is shown this much before the download page is opened.
    public const float OpenAfter = 3f;

    public static bool outOfDate = false;
    public static string latest = "";
    public static string failed = "";

    [Serializable]
    class Reply {
        public int ok;
        public string latest;
        public int uptodate;
    }

    /// <summary>
    /// Resets outOfDate, latest and failed first, so an earlier result never survives a failed
    /// call.
    /// </summary>
    public static IEnumerator Ask()
    {
        outOfDate = false;
        latest = "";
        failed = "";

        // Globals.classicVersion is what the build itself says it is.
        var url = "https://www.game-portal.example/v2/version.php?classic=1" +
                  "&version=" + UnityWebRequest.EscapeURL(Globals.classicVersion);

        using ( UnityWebRequest www = UnityWebRequest.Get(url) ) {
            yield return www.SendWebRequest();

            if ( www.result != UnityWebRequest.Result.Success ) {
                failed = www.error;
                yield break;
            }

            Reply reply = null;
            try {
                reply = JsonUtility.FromJson<Reply>(www.downloadHandler.text);
            }
            catch ( Exception error ) {
                Debug.LogWarning("[VersionCheck] " + error.Message + " - reply was: " + www.downloadHandler.text);
            }
            if ( reply is null || reply.ok != 1 ) {
                failed = "reponse invalide";
                yield break;
            }

            latest = reply.latest;
            // Only an explicit uptodate of 0 marks the build outdated; an absent field reads as 0
            // too.
            outOfDate = (reply.uptodate == 0);
        }
    }

    // Opens the download of the latest build in the player's browser.
    public static void Download()
    {
        // When the reply named no version, no download URL can be built, so nothing is opened.
        if ( latest == "" ) {
            return;
        }
        Application.OpenURL(string.Format(DownloadUrl, latest));
    }
}
