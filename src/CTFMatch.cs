using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
///     The CTF client - polls the match server and acts on its answers.
///
///     A single hidden behaviour, opened by the scenes that need it and shut as soon
///     as none of them is around any more.
///
///     DontDestroyOnLoad, because the point of the feature is a scene-to-scene
///     round trip: poll in the team room, travel to the arena, poll there for the
///     clock and the state, and end up back in your own room when the match ends.
/// </summary>
public class CTFMatch : MonoBehaviour
{
    public static CTFMatch instance;

    // The last answer from the server, straight off the wire. Null until the first one.
    public static CTFState State;

    public static TeamZone.Side MyTeam => State != null ? (TeamZone.Side)State.myTeam : TeamZone.Side.None;

    public static int SecondsLeft => State != null ? State.secondsLeft : 0;

    // The last team the server reported for this player.
    public static TeamZone.Side LastTeam = TeamZone.Side.None;

    // Which base to drop a fresh arrival at.
    public static TeamZone.Side pendingSide = TeamZone.Side.None;

    // Applied ONCE, on the scene the pending travel is taken to.
    public static bool pendingSpawn;

    // Set while travelling back to the lobby.
    public static bool pendingEntrance;

    // Per client, so a client opened again after Shut places the player once more.
    bool firstAnswer = true;

    string acted = "";
    string lastState = "";
    float nextPoll;
    bool busy;

    public static string Clock(int seconds)
    {
        if (seconds < 0)
            seconds = 0;

        // Negative values clamp to 0. For example, 125 gives "2:05".
        return (seconds / 60) + ":" + (seconds % 60).ToString("00");
    }

    public static void Open()
    {
        if (instance != null)
            return;

        GameObject host = new GameObject("CTFMatch");
        instance = host.AddComponent<CTFMatch>();
        DontDestroyOnLoad(host);
    }

    public static void Shut()
    {
        if (instance == null)
            return;

        // Reset here, because the Update that sets it stops running once the host is destroyed.
        Pvp.Forced = false;

        Destroy(instance.gameObject);
        instance = null;
        // With State cleared, doors, the clock and capture zones all read as "no match".
        State = null;
    }

    void Update()
    {
        // No scene to serve any more: stop rather than linger in somebody else's scene.
        if (WaitingRoom.Current == null && CTFConfig.Current == null && !pendingSpawn && !pendingEntrance)
        {
            Shut();
            return;
        }

        // PvP is forced on only inside an arena.
        Pvp.Forced = CTFConfig.Current != null;

        // One state poll is in flight at a time, at most every 0.5 s. Ready does not set busy, so
        // it can run alongside a poll.
        if (busy || Time.time < nextPoll)
            return;

        nextPoll = Time.time + 0.5f;
        StartCoroutine(Poll("state", ""));
    }

    IEnumerator Poll(string what, string extra)
    {
        busy = true;

        string url = "https://ctf-server.example/v2/ctf.php?uid=" + UnityWebRequest.EscapeURL(Globals.uid)
                   + "&classic=1"
                   + "&map=" + UnityWebRequest.EscapeURL(Globals.g_map)
                   + "&do=" + what + extra;

        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            yield return req.SendWebRequest();

            // busy is cleared before the answer is checked, so a failed or malformed answer still
            // allows the next poll.
            busy = false;

            if (req.result != UnityWebRequest.Result.Success)
                yield break;

            CTFState parsed = null;

            try
            {
                parsed = JsonUtility.FromJson<CTFState>(req.downloadHandler.text);
            }
            catch
            {
                parsed = null;
            }

            // A failed request, unparsable text or an ok other than 1 leaves State and LastTeam
            // untouched.
            if (parsed == null || parsed.ok != 1)
                yield break;

            State = parsed;

            // An answer with no team keeps LastTeam at the last real team.
            if (parsed.myTeam != (int)TeamZone.Side.None)
                LastTeam = (TeamZone.Side)parsed.myTeam;

            Act(parsed);
            // firstAnswer only drops after a valid answer has been acted on.
            firstAnswer = false;
        }
    }

    public static void SendReady(TeamZone.Side side, Action<string> then)
    {
        if (instance == null)
        {
            if (then != null)
                then("off");

            return;
        }

        instance.StartCoroutine(instance.Ready(side, then));
    }

    IEnumerator Ready(TeamZone.Side side, Action<string> then)
    {
        string url = "https://ctf-server.example/v2/ctf.php?uid=" + UnityWebRequest.EscapeURL(Globals.uid)
                   + "&classic=1"
                   + "&map=" + UnityWebRequest.EscapeURL(Globals.g_map)
                   + "&do=ready&side=" + ((int)side);

        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            yield return req.SendWebRequest();

            // Any failure reports "error". A successful answer passes on whatever note the server
            // sent, which may be empty.
            string note = "error";

            if (req.result == UnityWebRequest.Result.Success)
            {
                CTFState parsed = null;

                try
                {
                    parsed = JsonUtility.FromJson<CTFState>(req.downloadHandler.text);
                }
                catch
                {
                    parsed = null;
                }

                if (parsed != null && parsed.ok == 1)
                {
                    // The READY answer updates State and acts like a poll, but leaves LastTeam and
                    // firstAnswer alone.
                    State = parsed;
                    note = parsed.note;
                    Act(parsed);
                }
            }

            if (then != null)
                then(note);
        }
    }

    // A point scored: tell the server.
    public static void SendCapture()
    {
        if (instance != null)
            instance.StartCoroutine(instance.Poll("capture", ""));
    }

    // Leaving the arena after the match is over.
    public static void SendLeave()
    {
        if (instance != null)
            instance.StartCoroutine(instance.Poll("leave", ""));
    }

    void Act(CTFState s)
    {
        // Act only when the state, the team or the scene kind changed, otherwise
        // the same travel would be repeated on every poll.
        bool arena = CTFConfig.Current != null;

        // The last part is "a" in an arena and "l" elsewhere, so the same state is acted on again
        // after a scene load.
        string sig = s.state + "|" + s.myTeam + "|" + (arena ? "a" : "l");

        if (sig == acted)
            return;

        // The countdown plays once, the first time the arena sees the match
        // go from not-running to running.
        bool wasRunning = lastState == "running";

        acted = sig;
        lastState = s.state;

        if (s.state == "running" && !wasRunning && arena)
            CTFCountdown.Play(s.startsIn, StartArenaMusic);

        if (s.state == "starting" || s.state == "running")
        {
            // Outside the arena, on a team: off to the arena scene.
            if (s.myTeam != (int)TeamZone.Side.None && !arena && s.arena != "")
            {
                Go(s.arena, (TeamZone.Side)s.myTeam);
                return;
            }

            // First answer only: put the player on their team's spawn point.
            if (firstAnswer && arena && s.myTeam != (int)TeamZone.Side.None && CTFConfig.Current != null)
            {
                Vector2 at = CTFConfig.Current.Spawn((TeamZone.Side)s.myTeam);

                GameObject playerObj = GameObject.Find("/Player");

                if (playerObj != null)
                    playerObj.transform.position = new Vector3(at.x, at.y, 0f);
            }

            // In the arena without a team: back to the lobby.
            if (s.myTeam == (int)TeamZone.Side.None && arena)
            {
                Home(s);
                return;
            }

            // Acknowledge the load while the match is starting.
            if (s.state == "starting" && s.myTeam != (int)TeamZone.Side.None && arena && s.myLoaded == 0)
                StartCoroutine(Poll("loaded", ""));
        }
        else if (s.state == "ended")
        {
            // The match is over: say so, and go home.
            if (arena)
            {
                // The leave request survives the scene load, because this host is
                // DontDestroyOnLoad and pendingEntrance keeps Update from shutting it.
                SendLeave();
                Home(s);
            }
        }
        else if (s.state == "waiting")
        {
            if (arena)
                Home(s);
        }
    }

    // The arena's music: Resources/Musics/ctf, looped on a "Music" host that
    // survives scene loads.
    static void StartArenaMusic()
    {
        // An existing root "Music" object is reused. Otherwise one is created that survives scene
        // loads.
        GameObject host = GameObject.Find("/Music");

        if (host == null)
        {
            host = new GameObject("Music");
            host.AddComponent<AudioSource>();
            DontDestroyOnLoad(host);
        }

        AudioSource source = host.GetComponent<AudioSource>();

        if (source == null)
            source = host.AddComponent<AudioSource>();

        AudioClip clip = Resources.Load<AudioClip>("Musics/ctf");

        if (clip == null)
        {
            Debug.LogWarning("[CTF] Resources/Musics/ctf not found - the arena stays silent.");
            return;
        }

        source.clip = clip;
        source.loop = true;
        source.Play();
    }

    void Go(string arena, TeamZone.Side side)
    {
        // CTFConfig.Awake in the arena scene places the player at this side's base.
        pendingSide = side;
        pendingSpawn = true;

        Loading.open = true;
        // The current music host is destroyed before the load, so its track does not carry into
        // the next scene.
        Destroy(GameObject.Find("/Music"));
        Globals.g_map = arena;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/World/" + arena);
    }

    // Your own room again.
    void Home(CTFState s)
    {
        // With no lobby name the player stays put. acted already holds this signature, so it is
        // not retried until the state or team changes.
        if (s.lobby == "")
            return;

        pendingEntrance = true;
        // Cleared so a base placement still pending is not applied in the lobby.
        pendingSpawn = false;

        Loading.open = true;
        Destroy(GameObject.Find("/Music"));
        Globals.g_map = s.lobby;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/World/" + s.lobby);
    }
}

[Serializable]
public class CTFState
{
    /// <summary>
    /// An answer without ok reads as 0 and is dropped by the ok != 1 checks.
    /// </summary>
    public int ok;
    public string state = "waiting";
    public int redReady;
    public int blueReady;
    public string arena = "";
    public string lobby = "";
    public int redScore;
    public int blueScore;
    public int startsIn;
    public int secondsLeft;
    public int myTeam;
    public int myLoaded;
    public string note = "";
}
