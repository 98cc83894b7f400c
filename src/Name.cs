/*
 * Keeps this object at a fixed offset from playerTransform, measured once at Start, and sets its
 * Text child to the local nickname.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Name : MonoBehaviour
{
    public Transform playerTransform;
    private Vector3 offset;

    void Start()
    {
        offset = transform.position - playerTransform.position;
        transform.Find("Text").GetComponent<Text>().text = Globals.nickname;
    }

    void Update()
    {
        transform.position = playerTransform.position + offset;
    }
}
