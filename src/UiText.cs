using TMPro;

/// <summary>
/// The one size and leading every change bubble in the game uses, so that what someone eats, drops
/// and is given all reads as part of the same stream.
/// </summary>
public static class UiText
{
    public const int FontSize = 18;

    public const float LineSpacing = 22f;

    public const float CharacterSpacing = 2f;

    public static void Apply(TMP_Text label)
    {
        if (label == null) return;

        // Overwrites whatever size and spacing the label was authored with.
        label.fontSize = FontSize;
        label.lineSpacing = LineSpacing;
        label.characterSpacing = CharacterSpacing;
    }
}
