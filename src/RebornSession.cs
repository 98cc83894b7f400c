using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Parties and guilds belong to a Reborn session. This is the classic client: nothing here
/// starts one, so Active stays false and ChatCommands answers for them.
/// </summary>
public static class RebornSession
{
    public static bool Active { get { return false; } }

    /// <summary>Sends a party or guild command; the server's answer goes to the chat log.</summary>
    public static void Send(string command, string name)
    {
        // The chat lives through every scene, so its object runs the request.
        Chat chat = Object.FindFirstObjectByType<Chat>();
        if (chat != null) chat.StartCoroutine(Ask(command, name));
    }

    static IEnumerator Ask(string command, string name)
    {
        string url = NetConfig.RebornUrl + "?do=" + command + "&uid=" + Globals.uid + "&name=" + UnityWebRequest.EscapeURL(name);
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success) { Chat.Add(www.error); }
            else if (www.downloadHandler.text != "") { Chat.Add(www.downloadHandler.text); }
        }
    }
}
