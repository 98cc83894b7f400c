using UnityEngine;

/// <summary>
/// Greys a prop's sprites while the local player is down, and gives them their colour back when
/// he is up again. Only the colour is touched, so a flash's alpha goes on as it was.
/// </summary>
public class GreyWhenDead : MonoBehaviour
{
    private const float Grey = 0.45f;
    private bool grey;

    private void Update()
    {
        // Acts only when the alive state changes.
        if (grey == !Globals.alive) return;
        grey = !Globals.alive;
        float v = grey ? Grey : 1f;
        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (r == null) continue;
            Color c = r.color;
            c.r = c.g = c.b = v;
            r.color = c;
        }
    }
}
