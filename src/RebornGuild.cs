/// <summary>The guild commands of a Reborn session (ChatCommands only calls them while it is on).</summary>
public static class RebornGuild
{
    public static void Create(string name) { RebornSession.Send("guildcreate", name); }
    public static void Apply(string name) { RebornSession.Send("guildjoin", name); }
    public static void Accept(string name) { RebornSession.Send("guildaccept", name); }
    public static void Refuse(string name) { RebornSession.Send("guildrefuse", name); }
    public static void Leave() { RebornSession.Send("leaveguild", ""); }
    public static void Describe() { RebornSession.Send("guild", ""); }
}
