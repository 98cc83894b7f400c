using UnityEngine;

public class Grab : MonoBehaviour
{
    /// <summary>
    /// Set from outside; nothing in this class reads or changes it.
    /// </summary>
    public bool isGrabbed; // Utilisé pour indiquer si le personnage est grabbed
    public GameObject follow; // Utilisé pour savoir qui est-ce qui a grab le personnage
    public bool spawned; // Utilisé pour forcer le personnage à apparaître grabbed

    private void OnTriggerStay2D(Collider2D other)
    {

    }

    private void FixedUpdate()
    {
    }
}
