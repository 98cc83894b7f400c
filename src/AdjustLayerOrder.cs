using UnityEngine;

public class AdjustLayerOrder : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {

    }

    void FixedUpdate()
    {
        // Finds the root object named Player twice per physics step; with no player the order is
        // left unchanged.
        if (GameObject.Find("/Player") != null)
        {
            // Sprites more than half a unit below the player get order 5, and all others order 3.
            if (this.transform.position.y < GameObject.Find("/Player").transform.position.y - 0.5f)
            {
                GetComponent<SpriteRenderer>().sortingOrder = 5;
            }
            else
            {
                GetComponent<SpriteRenderer>().sortingOrder = 3;
            }
        }
    }
}
