using UnityEngine;
using UnityEngine.InputSystem;

public class Name : MonoBehaviour
{
    public Transform playerTransform;
    private Vector3 offset;

    void Start()
    {
        // The offset is captured once at Start, so the name keeps its initial distance from the
        // player.
        offset = transform.position - playerTransform.position;
    }

    void Update()
    {
        transform.position = playerTransform.position + offset;
    }
}
