using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

public class MainCamera : MonoBehaviour
{
    public Transform Target;
    private Vector3 bottomLeftLimit;
    private Vector3 topRightLimit;

    private float halfHeight;
    private float halfWidth;

    public Tilemap tilemap;
    private GameObject playerNameUI;
    private Vector3 originalUIPosition;

    public static Vector3 Pos;
    public static Vector2 Shift;

    private void Start()
    {
        tilemap = GameObject.Find("Map/Grid/Floor").GetComponent<Tilemap>();

        halfHeight = Camera.main.orthographicSize;
        halfWidth = halfHeight * Camera.main.aspect;
        Bounds bounds = tilemap.localBounds;

        // The view stops where it would leave the present map; a MapConfig
        // in the scene can narrow that area.
        MapConfig config = Object.FindFirstObjectByType<MapConfig>();
        if (config != null) {
            bounds = config.CameraArea(bounds);
        }

        // Pulls the limits in by half the view so the edges of the view stay on the map. If the
        // map is narrower or shorter than the view, the view stays centred on it that way.
        bottomLeftLimit = bounds.min + new Vector3(halfWidth, halfHeight, 0f);
        topRightLimit = bounds.max - new Vector3(halfWidth, halfHeight, 0f);
        if (bottomLeftLimit.x > topRightLimit.x) { bottomLeftLimit.x = topRightLimit.x = bounds.center.x; }
        if (bottomLeftLimit.y > topRightLimit.y) { bottomLeftLimit.y = topRightLimit.y = bounds.center.y; }

        playerNameUI = GameObject.Find("/Player/PlayerName/Text");

        if (playerNameUI != null)
        {
            originalUIPosition = playerNameUI.transform.position;
        }
    }

    // Reference height and vertical offset, in pixels, of the player's name
    // card.
    private const float NameRefHeight = 480f;
    private const float NameDrop = -42f;

    void Update()
        {
            // Z of -1 keeps the camera in front of the sprites at z 0.
            Vector3 newPosition = new Vector3(Target.position.x + Shift.x, Target.position.y + Shift.y, -1f);
            transform.position = newPosition;

        transform.position = new Vector3(
            Mathf.Clamp(transform.position.x, bottomLeftLimit.x, topRightLimit.x),
            Mathf.Clamp(transform.position.y, bottomLeftLimit.y, topRightLimit.y),
            -1f
        );

            // Published after clamping so other scripts read where the view actually is.
            Pos = transform.position;

        if ( playerNameUI != null && Camera.main != null && Camera.main.orthographic ) {
            RectTransform card = playerNameUI.GetComponent<RectTransform>();
            Vector3 offset = Target.position - transform.position;
            // Converts world units to card pixels. Example: orthographicSize 5 gives 480/10 = 48
            // px per unit.
            float pixels = NameRefHeight / (2f * Camera.main.orthographicSize);
            card.anchoredPosition = new Vector2(offset.x * pixels, NameDrop + offset.y * pixels);
        }
        }
    }
