using UnityEngine;

/// <summary>
/// Hides this GameObject's SpriteRenderers while the player is dead.
/// </summary>
public class HideWhenDead : MonoBehaviour
{
    SpriteRenderer[] parts;
    bool hidden;

    void Awake()
    {
        // Inactive children are collected too, so a part switched off at Awake is still hidden and
        // shown later.
        parts = GetComponentsInChildren<SpriteRenderer>(true);
    }

    void Update()
    {
        // Acts only when the alive state changes, so renderers are not toggled every frame.
        if (hidden == !Globals.alive) return;
        hidden = !Globals.alive;
        foreach (var p in parts)
            if (p != null) p.enabled = !hidden;
    }
}
