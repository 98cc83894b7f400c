using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Playing together. While a world map is loaded, every NetConfig.SendInterval the local player's
/// state goes to the server with what he did since (grabs, drops, door toggles, hits), and the
/// reply is laid over the map: the other players, the props, the NPCs and the enemies, all made in
/// code, and who holds what. The map's host also sends back where its NPCs and enemies are.
/// The character is saved every NetConfig.PersistInterval and on PersistNow.
/// </summary>
public class NetSync : MonoBehaviour
{
    /// <summary>A PvP hit another player landed on us.</summary>
    [Serializable]
    public class Hurt
    {
        public string from = "";
        public int dmg;
    }

    /// <summary>The map's state as this player must see it.</summary>
    [Serializable]
    public class Reply
    {
        public int ok;
        public string host = "";
        public List<NetPlayer> players = new List<NetPlayer>();
        public List<NetPropState> props = new List<NetPropState>();
        public List<NetNpcState> npcs = new List<NetNpcState>();
        public List<NetEnemy.State> enemies = new List<NetEnemy.State>();
        public string holding = "";         // the prop this player holds
        public string holdingPlayer = "";   // the player he carries
        public string heldBy = "";          // who carries him
        public string carrierMap = "";
        public float carrierX;
        public float carrierY;
        public List<Hurt> hurts = new List<Hurt>();
    }

    public static NetSync instance;

    public readonly List<NetProp> Props = new List<NetProp>();
    private readonly Dictionary<string, RemotePlayerV2> remotes = new Dictionary<string, RemotePlayerV2>();
    private readonly Dictionary<string, NetNpc> npcs = new Dictionary<string, NetNpc>();
    private readonly Dictionary<string, NetEnemy> enemies = new Dictionary<string, NetEnemy>();
    private readonly List<string> actions = new List<string>();

    private GameObject player;      // the /Player of the map being synced, null outside world maps
    private string host = "";
    private int epoch;              // moves with each map, so a late reply for the last one is dropped
    private int acted;              // moves with each action queued
    private bool sending;
    private bool gotFull;
    private float nextSend;
    private float nextPersist;
    private int shownSeq;
    private float swingAt = -1f;
    private int attackFrame = -1;
    private int hurtSeq;
    private float hurtFor;

    public bool IsHost { get { return host != "" && host == Globals.uid; } }

    /// <summary>One for the whole run, kept across levels; it works only while a map with a /Player is loaded.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        GameObject go = new GameObject("NetSync");
        go.AddComponent<NetSync>();
        DontDestroyOnLoad(go);
    }

    private void Awake()
    {
        instance = this;
        shownSeq = Chat.Seq;
    }

    private void Update()
    {
        GameObject p = GameObject.Find("/Player");
        if (p == null || p.GetComponent<Movement>() == null)
        {
            if (player != null) Arrive(null);
            return;
        }
        if (p != player) Arrive(p);

        ShowMyLine();
        TrackSwing();

        if (!sending && Time.time >= nextSend)
        {
            nextSend = Time.time + NetConfig.SendInterval;
            StartCoroutine(Send());
        }
        if (Time.time >= nextPersist) PersistNow();
    }

    /// <summary>A new map (or none): what belonged to the last one went with its scene.</summary>
    private void Arrive(GameObject p)
    {
        player = p;
        epoch++;
        sending = false;
        gotFull = false;
        host = "";
        actions.Clear();
        Props.Clear();
        remotes.Clear();
        npcs.Clear();
        enemies.Clear();
        nextSend = 0f;
        nextPersist = Time.time + NetConfig.PersistInterval;
    }

    /// <summary>The local player's new chat line, as a bubble over him.</summary>
    private void ShowMyLine()
    {
        if (Chat.Seq == shownSeq) return;
        shownSeq = Chat.Seq;
        ChatBubble bubble = player.GetComponent<ChatBubble>();
        if (bubble == null) bubble = player.AddComponent<ChatBubble>();
        bubble.Show(Chat.MyLine);
    }

    /// <summary>
    /// Attack keeps its frame to itself; a swing starts when its hitbox goes live and lasts
    /// Charset.AttackFrames frames of Charset.AttackFrameTime.
    /// </summary>
    private void TrackSwing()
    {
        Transform t = player.transform.Find("Hitbox");
        BoxCollider2D hitbox = t == null ? null : t.GetComponent<BoxCollider2D>();
        bool live = hitbox != null && hitbox.enabled;
        if (live && swingAt < 0f) swingAt = Time.time;
        attackFrame = -1;
        if (swingAt < 0f) return;
        int frame = (int)((Time.time - swingAt) / Charset.AttackFrameTime);
        if (frame < Charset.AttackFrames) attackFrame = frame;
        else if (!live) swingAt = -1f;
    }

    private IEnumerator Send()
    {
        sending = true;
        int sentEpoch = epoch;
        int sentActed = acted;
        using (UnityWebRequest www = UnityWebRequest.Post(NetConfig.SyncUrl, State()))
        {
            yield return www.SendWebRequest();
            if (sentEpoch != epoch) yield break;
            sending = false;
            if (www.result != UnityWebRequest.Result.Success) yield break;
            Reply r = JsonUtility.FromJson<Reply>(www.downloadHandler.text);
            // Something done after this request left is not in its reply yet.
            if (r != null && r.ok == 1) Apply(r, acted != sentActed);
        }
    }

    private WWWForm State()
    {
        Vector3 at = player.transform.position;
        Movement m = player.GetComponent<Movement>();
        WWWForm f = new WWWForm();
        f.AddField("uid", Globals.uid);
        f.AddField("map", Globals.g_map);
        f.AddField("x", Functions.Num(at.x));
        f.AddField("y", Functions.Num(at.y));
        f.AddField("dir", Charset.IsDir(Movement.player_anim_direction) ? Movement.player_anim_direction : "down");
        f.AddField("walk", m.player_anim_state.ToString());
        f.AddField("alive", Globals.alive ? "1" : "0");
        f.AddField("crate", Crate.Active ? "1" : "0");
        f.AddField("pvp", Pvp.Active ? "1" : "0");
        f.AddField("def", Combat.MyDefense().ToString());
        f.AddField("race", Globals.race);
        f.AddField("head", Globals.skin_head.ToString());
        f.AddField("hair", Globals.skin_hairstyle.ToString());
        f.AddField("body", Globals.skin_body.ToString());
        f.AddField("weapon", Globals.skin_weapon.ToString());
        f.AddField("chat", Chat.MyLine);
        f.AddField("chatSeq", Chat.Seq.ToString());
        f.AddField("attack", attackFrame.ToString());
        f.AddField("talk", NetNpc.TalkingId);
        f.AddField("hurtSeq", hurtSeq.ToString());
        f.AddField("hurtFor", Functions.Num(hurtFor));
        f.AddField("full", gotFull ? "0" : "1");
        f.AddField("act", string.Join("|", actions));
        actions.Clear();
        if (IsHost)
        {
            List<string> report = new List<string>();
            foreach (NetNpc npc in npcs.Values)
            {
                if (npc == null) continue;
                NetNpcState s = npc.Report();
                report.Add(s.id + "," + Functions.Num(s.x) + "," + Functions.Num(s.y) + "," + s.dir);
            }
            f.AddField("npcs", string.Join(";", report));
            report.Clear();
            foreach (NetEnemy enemy in enemies.Values)
            {
                if (enemy == null) continue;
                NetEnemy.State s = enemy.Report();
                report.Add(s.id + "," + Functions.Num(s.x) + "," + Functions.Num(s.y) + "," + s.dir + "," + s.state + "," + s.aggro + "," + s.seq);
            }
            f.AddField("enemies", string.Join(";", report));
        }
        return f;
    }

    private void Apply(Reply r, bool stale)
    {
        host = r.host == null ? "" : r.host;
        bool amHost = IsHost;
        Players(r.players);
        foreach (NetNpcState s in r.npcs)
        {
            NetNpc npc;
            if (!npcs.TryGetValue(s.id, out npc) || npc == null) npcs[s.id] = npc = MakeNpc(s);
            // One that another player talks to takes the server's facing, turned to the speaker.
            npc.Apply(s, amHost && !BusyNpc(s.id));
        }
        if (r.npcs.Count > 0) gotFull = true;
        foreach (NetEnemy.State s in r.enemies)
        {
            NetEnemy enemy;
            if (!enemies.TryGetValue(s.id, out enemy) || enemy == null) enemies[s.id] = enemy = NetEnemy.Make(s);
            enemy.Apply(s, amHost);
        }
        // Holds and props wait for a reply that knows what this player did last.
        if (!stale)
        {
            foreach (NetPropState s in r.props)
            {
                NetProp prop = Props.Find(x => x != null && x.id == s.id);
                if (prop == null) Props.Add(prop = MakeProp(s));
                prop.Apply(s);
            }
            Carry.SetHeld(r.holding);
            Carry.SetHeldPlayer(r.holdingPlayer);
        }
        CarriedBody.Apply(r.heldBy, r.carrierMap, r.carrierX, r.carrierY);
        Hurts(r.hurts);
    }

    private void Players(List<NetPlayer> players)
    {
        HashSet<string> listed = new HashSet<string>();
        foreach (NetPlayer p in players)
        {
            if (p.uid == Globals.uid) continue;
            listed.Add(p.uid);
            RemotePlayerV2 remote;
            if (!remotes.TryGetValue(p.uid, out remote) || remote == null) remotes[p.uid] = remote = RemotePlayerV2.Make(p);
            remote.Apply(p);
            BoxGrabZone.Feed(remote, p);
        }
        // Gone once he has been missing from enough replies in a row (he quit or left the map).
        foreach (string uid in new List<string>(remotes.Keys))
        {
            RemotePlayerV2 remote = remotes[uid];
            if (listed.Contains(uid)) continue;
            if (remote != null && ++remote.Missed < NetConfig.RemoteMissLimit) continue;
            if (remote != null) Destroy(remote.gameObject);
            remotes.Remove(uid);
        }
    }

    /// <summary>PvP hits on us, checked again on this end: both switches and the zone.</summary>
    private void Hurts(List<Hurt> hurts)
    {
        PlayerDamage damage = player.GetComponent<PlayerDamage>();
        foreach (Hurt h in hurts)
        {
            RemotePlayerV2 from;
            if (damage == null || !remotes.TryGetValue(h.from, out from) || from == null) continue;
            if (!Pvp.CanHit(from.Pvp) || damage.Invulnerable || CarriedBody.Carried) continue;
            DamageNumber.Show(player.transform, h.dmg);
            damage.Hit(h.dmg);
        }
    }

    private static NetProp MakeProp(NetPropState s)
    {
        bool door = s.type == "door";
        GameObject go = new GameObject("Prop " + s.id);
        go.transform.position = new Vector3(s.x, s.y, 0f);
        GameObject body = new GameObject("Sprite");
        body.transform.SetParent(go.transform, false);
        SpriteRenderer sr = body.AddComponent<SpriteRenderer>();
        Sprite[] sheet = Resources.LoadAll<Sprite>(s.sprite);
        if (sheet.Length > 0) sr.sprite = sheet[0];
        // The colliders come first: NetProp sorts them into body and zone when it wakes.
        BoxCollider2D solid = go.AddComponent<BoxCollider2D>();
        solid.size = door ? new Vector2(1f, 0.5f) : new Vector2(0.7f, 0.5f);
        CircleCollider2D zone = go.AddComponent<CircleCollider2D>();
        zone.isTrigger = true;
        zone.radius = door ? 1.1f : 0.8f;
        NetProp prop = go.AddComponent<NetProp>();
        prop.id = s.id;
        prop.type = s.type;
        prop.carryable = s.carryable == 1;
        if (door) go.AddComponent<NetDoor>().Load(s.sprite);
        return prop;
    }

    private static NetNpc MakeNpc(NetNpcState s)
    {
        GameObject go = new GameObject("Npc " + s.id);
        go.transform.position = new Vector3(s.x, s.y, 0f);
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.4f);
        CircleCollider2D zone = go.AddComponent<CircleCollider2D>();
        zone.isTrigger = true;
        zone.radius = 1f;
        return go.AddComponent<NetNpc>();
    }

    private void Queue(string action)
    {
        actions.Add(action);
        acted++;
    }

    public void GrabProp(string id) { Queue("grab:" + id); }
    public void DropProp(string id, Vector2 at) { Queue("drop:" + id + ":" + Functions.Num(at.x) + ":" + Functions.Num(at.y)); }
    public void GrabPlayer(string uid) { Queue("grabp:" + uid); }
    public void DropPlayer(string uid) { Queue("dropp:" + uid); }
    public void ToggleDoor(string id) { Queue("door:" + id); }
    public void HitEnemy(string id, int damage) { Queue("hit:" + id + ":" + damage); }
    public void HitPlayer(string uid, int damage) { Queue("phit:" + uid + ":" + damage); }

    /// <summary>Others see us blink for as long as our invulnerability lasts.</summary>
    public void ReportHurt(float seconds)
    {
        hurtSeq++;
        hurtFor = seconds;
    }

    public Transform RemoteTransform(string uid)
    {
        RemotePlayerV2 remote;
        if (uid == null || !remotes.TryGetValue(uid, out remote) || remote == null) return null;
        return remote.transform;
    }

    public string RemoteFacing(string uid)
    {
        RemotePlayerV2 remote;
        if (uid == null || !remotes.TryGetValue(uid, out remote) || remote == null) return "down";
        return remote.Facing;
    }

    /// <summary>This client's player or another one, by uid.</summary>
    public Transform FindPlayer(string uid)
    {
        if (uid == Globals.uid) return player != null ? player.transform : null;
        return RemoteTransform(uid);
    }

    public bool IsPlayerAlive(string uid)
    {
        if (uid == Globals.uid) return Globals.alive;
        RemotePlayerV2 remote;
        return uid != null && remotes.TryGetValue(uid, out remote) && remote != null && remote.Alive;
    }

    public Transform ClosestPlayerTo(Vector3 at)
    {
        Transform best = player != null ? player.transform : null;
        float bestDist = best != null ? Vector2.Distance(best.position, at) : float.MaxValue;
        foreach (RemotePlayerV2 remote in remotes.Values)
        {
            if (remote == null) continue;
            float dist = Vector2.Distance(remote.transform.position, at);
            if (dist < bestDist)
            {
                bestDist = dist;
                best = remote.transform;
            }
        }
        return best;
    }

    /// <summary>Whether another player is talking to that NPC.</summary>
    public bool BusyNpc(string id)
    {
        if (string.IsNullOrEmpty(id)) return false;
        foreach (RemotePlayerV2 remote in remotes.Values)
            if (remote != null && remote.Talking == id) return true;
        return false;
    }

    public void PersistNow()
    {
        if (player == null) return;
        nextPersist = Time.time + NetConfig.PersistInterval;
        StartCoroutine(Save());
    }

    /// <summary>saveCharacterData with the fields getCharacterData gives back, from where he stands.</summary>
    private IEnumerator Save()
    {
        Vector3 at = player.transform.position;
        string dir = Charset.IsDir(Movement.player_anim_direction) ? Movement.player_anim_direction : Globals.g_pos_dir;
        string url = NetConfig.SaveUrl + "?data=1&uid=" + Esc(Globals.uid) + "&exp=" + Globals.exp
            + "&level=" + Globals.level + "&kimas=" + Globals.kimas + "&g_map=" + Esc(Globals.g_map)
            + "&g_pos_x=" + Functions.Num(at.x) + "&g_pos_y=" + Functions.Num(at.y) + "&g_pos_dir=" + dir
            + "&skin_sex=" + Globals.skin_sex + "&skin_head=" + Globals.skin_head
            + "&skin_hairstyle=" + Globals.skin_hairstyle + "&skin_body=" + Globals.skin_body
            + "&skin_weapon=" + Globals.skin_weapon + "&race=" + Esc(Globals.race) + "&classe=" + Esc(Globals.classe)
            + "&currentHP=" + Globals.currentHP + "&maxHP=" + Globals.maxHP
            + "&currentMP=" + Globals.currentMP + "&maxMP=" + Globals.maxMP + "&pvp=" + (Pvp.On ? 1 : 0);
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success) Debug.LogWarning("[NetSync] save failed: " + www.error);
        }
    }

    private static string Esc(string s)
    {
        return UnityWebRequest.EscapeURL(s == null ? "" : s);
    }
}
