/// <summary>The party commands of a Reborn session (ChatCommands only calls them while it is on).</summary>
public static class RebornParty
{
    public static void Invite(string name) { RebornSession.Send("invite", name); }
    public static void Join() { RebornSession.Send("join", ""); }
    public static void Leave() { RebornSession.Send("leave", ""); }
}
