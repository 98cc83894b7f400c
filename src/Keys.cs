using UnityEngine.InputSystem;

/// <summary>
/// Every script reads the keyboard through here, so the keys that mean "confirm" or "attack" are
/// decided in one place. Movement is on the arrows only.
/// </summary>
public static class Keys
{
    /// <summary>
    /// Keys the item bar may be bound to, stored by their Key name. E and X are left out: E is
    /// attack and confirm, X backs out of the menus and the dialogs.
    /// </summary>
    private static readonly Key[] Bindable =
    {
        Key.A, Key.B, Key.C, Key.D, Key.F, Key.G, Key.H, Key.I, Key.J, Key.K, Key.L, Key.M,
        Key.N, Key.O, Key.P, Key.Q, Key.R, Key.S, Key.T, Key.U, Key.V, Key.W, Key.Y, Key.Z,
        Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5,
        Key.Digit6, Key.Digit7, Key.Digit8, Key.Digit9, Key.Digit0,
    };

    // No keyboard (none plugged in yet) reads as nothing pressed.
    public static bool Pressed(Key key)
    {
        return Keyboard.current != null && Keyboard.current[key].wasPressedThisFrame;
    }

    public static bool Held(Key key)
    {
        return Keyboard.current != null && Keyboard.current[key].isPressed;
    }

    public static bool UpPressed { get { return Pressed(Key.UpArrow); } }
    public static bool DownPressed { get { return Pressed(Key.DownArrow); } }
    public static bool LeftPressed { get { return Pressed(Key.LeftArrow); } }
    public static bool RightPressed { get { return Pressed(Key.RightArrow); } }

    public static bool UpHeld { get { return Held(Key.UpArrow); } }
    public static bool DownHeld { get { return Held(Key.DownArrow); } }
    public static bool LeftHeld { get { return Held(Key.LeftArrow); } }
    public static bool RightHeld { get { return Held(Key.RightArrow); } }

    // E is both attack and confirm, so in the world one press may do either (Attack asks Interact first).
    public static bool Confirm { get { return Pressed(Key.Space) || Pressed(Key.E) || Pressed(Key.Enter); } }

    public static bool AttackPressed { get { return Pressed(Key.E); } }

    /// <summary>The name of a bindable key pressed this frame, or "" when none was.</summary>
    public static string PressedBindable()
    {
        foreach (Key k in Bindable) { if (Pressed(k)) { return k.ToString(); } }
        return "";
    }

    /// <summary>How a stored key name is shown: "Digit4" as "4", letters as they are.</summary>
    public static string Label(string key)
    {
        if (string.IsNullOrEmpty(key)) { return ""; }
        return key.StartsWith("Digit") ? key.Substring(5) : key;
    }
}
