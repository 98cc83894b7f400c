/*
 * Asks the backend whether the server is open and leaves the answer in static fields, for the
 * caller to read after the coroutine ends. failed holds the network error, or a fixed text for an
 * unusable reply. closed is true only when a valid reply carries opened 0. message is the reply's
 * own text, or Fallback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// Whether the CLASSIC server is open, and, when it is closed, why.
public static class ServerOpen
{
    // Shown when the reply carries no message of its own.
    public const string Fallback = "Shin Sekai Online CLASSIC est actuellement ferme.";

    public static bool closed = false;
    public static string message = "";
    public static string failed = "";

    [Serializable]
    class Reply {
        public int ok;
        public int opened;
        public string message;
    }

    public static IEnumerator Ask()
    {
        // Resetting first means a repeated Ask never shows the previous call's result.
        closed = false;
        failed = "";
        message = Fallback;

        using ( UnityWebRequest www = UnityWebRequest.Get("https://www.game-portal.example/v2/open.php?classic=1") ) {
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
                Debug.LogWarning("[ServerOpen] " + error.Message + " - reply was: " + www.downloadHandler.text);
            }
            // JsonUtility leaves fields that are missing from the reply at 0, so a body without ok
            // set to 1 counts as invalid. In that case closed stays false, so callers must check
            // failed.
            if ( reply is null || reply.ok != 1 ) {
                failed = "reponse invalide";
                yield break;
            }

            closed = (reply.opened == 0);
            if ( !string.IsNullOrEmpty(reply.message) ) {
                message = reply.message;
            }
        }
    }
}
