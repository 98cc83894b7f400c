// Host scene pieces for capture the flag: the lobby (waiting room, a red and a blue team room with its door)
// and the arena (flag types and spawns, a capture zone per side, a map config that is not a safe zone).
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // The names the server's "ctf" key uses.
        public const string CtfLobby = "Vesparae/CTF/Lobby";
        public const string CtfArena = "Vesparae/CTF/Arena";

        static partial void AddCtfScenes(string name)
        {
            if (name == "Scenes/World/" + CtfLobby) BuildLobby();
            else if (name == "Scenes/World/" + CtfArena) BuildArena();
        }

        static void BuildLobby()
        {
            var map = GameObject.Find("/Map").transform;
            // The rooms first: the waiting room looks them up when it wakes.
            TeamRoom(map, TeamZone.Side.Blue, new Vector2(10f, -15f));
            TeamRoom(map, TeamZone.Side.Red, new Vector2(38f, -15f));
            var room = Placed("WaitingRoom", map, new Vector2(24f, -30f)).AddComponent<WaitingRoom>();
            room.teams = true;
            room.leftLabel = "Equipe bleue";
            room.rightLabel = "Equipe rouge";
            room.gameObject.SetActive(true);
            Teleporter(map, LobbyExit, FieldMap, LobbyExitArrival, "down");
        }

        /// <summary>A 12x10 room (TeamZone trigger) entered from the hall below through its door; the door's box
        /// straddles the wall, so it is reached from inside the room and from the hall.</summary>
        static void TeamRoom(Transform map, TeamZone.Side side, Vector2 at)
        {
            var room = Make(side + "Room", map);
            room.transform.position = at;
            Box(room, new Vector2(12f, 10f), true);
            room.AddComponent<TeamZone>().side = side;
            var door = Sprite("Door", room.transform, new Vector2(0f, -5f), "Props/door");
            Box(door, new Vector2(2f, 1.5f), true);
            door.AddComponent<CTFDoor>().side = side;
        }

        static void BuildArena()
        {
            var map = GameObject.Find("/Map").transform;
            Make("MapConfig", map).AddComponent<MapConfig>().safeZone = false;
            Capture(map, TeamZone.Side.Red, new Vector2(44f, -20f), "FlagBlue");
            Capture(map, TeamZone.Side.Blue, new Vector2(4f, -20f), "FlagRed");
            // Set up before it wakes, as a scene's fields are: CTFConfig places an arriving player on his spawn.
            var holder = Placed("CTFConfig", map, new Vector2(24f, -20f));
            var config = holder.AddComponent<CTFConfig>();
            config.redFlagType = "FlagRed";
            config.blueFlagType = "FlagBlue";
            config.redSpawn = Make("RedSpawn", holder.transform).transform;
            config.redSpawn.position = new Vector2(38f, -20f);
            config.blueSpawn = Make("BlueSpawn", holder.transform).transform;
            config.blueSpawn.position = new Vector2(10f, -20f);
            holder.SetActive(true);
        }

        /// <summary>A side's 4x4 capture zone, scoring only with the other side's flag.</summary>
        static void Capture(Transform map, TeamZone.Side side, Vector2 at, string flag)
        {
            var zone = Sprite(side + "Capture", map, at);
            Box(zone, new Vector2(4f, 4f), true);
            var capture = zone.AddComponent<CaptureZone>();
            capture.side = side;
            capture.flagType = flag;
            capture.sound = "select";
        }

        /// <summary>An inactive object at a world position, so its components can be set up before they wake.</summary>
        static GameObject Placed(string name, Transform parent, Vector2 at)
        {
            var go = Make(name, parent);
            go.SetActive(false);
            go.transform.position = at;
            return go;
        }
    }
}
