using UnityEngine;

/// <summary>
/// What Space does: the first thing that takes the press wins.
///
/// One key, several things: a door, carrying what is in front of you, talking
/// to what is in front of you, or using what you are standing on.
/// </summary>
public static class Interact
{
    public static bool TryUse()
    {
        // Each guard swallows the press before any handler can run. The order among the handlers
        // below is the priority order.
        if (Globals.preventEverything) return false;
        if (Chat.Typing) return false;          // Space is for chat while typing
        if (Music.Active) return false;         // the overlay owns the keyboard
        if (Dialog.Open || MatchPrompt.Open || MainMenu.Open) return false;
        if (Dialog.JustClosed) return false;    // this press was "get out of that box", not "open one"

        // Each TryUse returns true once it has acted, and the chain stops at the first true.
        if (CTFDoor.TryUse()) return true;
        if (Carry.TryUse()) return true;        // a bare crate reads as fine to talk to, so carrying has to win
        if (Sign.TryUse()) return true;
        if (ShopKeeper.TryUse()) return true;
        if (Innkeeper.TryUse()) return true;
        if (NetNpc.TryUse()) return true;
        if (NetDoor.TryUse()) return true;
        if (Teleport.TryUse()) return true;
        return false;
    }
}
