using UnityEngine;

/// <summary>
/// Plays short sampled notes at a chosen pitch. The AudioSources are pooled so
/// that notes fired in quick succession overlap instead of cutting each other
/// off, and a single method hides how many voices sit underneath.
/// </summary>
public class NotePlayer : MonoBehaviour
{
    /// <summary>
    /// Six voices means a seventh note within one clip's length cuts off the oldest still sounding.
    /// </summary>
    private const int Voices = 6;

    private AudioSource[] pool;
    private int next;

    /// <summary>Fires one note, overlapping with whatever it starts on.</summary>
    public void Play(AudioClip clip, float pitch)
    {
        if (clip == null) return;
        // Built on first use rather than in Awake, so no sources exist until a note is actually
        // played.
        if (pool == null)
        {
            pool = new AudioSource[Voices];
            for (int i = 0; i < Voices; i++)
            {
                // spatialBlend stays 0: plain 2D sound with no falloff
                AudioSource s = gameObject.AddComponent<AudioSource>();
                s.playOnAwake = false;
                s.spatialBlend = 0f;
                pool[i] = s;
            }
        }
        AudioSource src = pool[next];
        // Round robin: with six voices, calls go to sources 0..5 then wrap back to 0.
        next = (next + 1) % Voices;
        src.pitch = pitch;
        src.clip = clip;
        src.Play();
    }
}
