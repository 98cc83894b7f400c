using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everything makes noise through here, so that the volume you turn down is the
/// one you turned down.
/// </summary>
public static class Sfx
{
    /// <summary>
    /// Cache of loaded clips by name, including null results, so a missing file hits Resources.Load
    /// only once.
    /// </summary>
    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    /// <summary>
    /// Keyed by instance ID; an entry whose source was destroyed reads as null and is replaced on
    /// the next call.
    /// </summary>
    static readonly Dictionary<int, AudioSource> sources = new Dictionary<int, AudioSource>();

    /// <summary>Play a clip by name, from Assets/Resources/Sounds/name.(mp3|wav), from this object.</summary>
    public static void Play(GameObject on, string clipName, float volume = 1f)
    {
        if (on == null) return;

        AudioClip clip = Load(clipName);
        if (clip == null) return;

        Source(on).PlayOneShot(clip, volume);
    }

    /// <summary>One of the two swipes, picked at random, so a rally does not sound like a loop.</summary>
    public static string Sword()
    {
        // The upper bound is exclusive for ints, so this yields 0 or 1, an even split between the
        // two names.
        return Random.Range(0, 2) == 0 ? "Sword1" : "Sword2";
    }

    static AudioClip Load(string name)
    {
        AudioClip clip;
        if (clips.TryGetValue(name, out clip)) return clip;

        clip = Resources.Load<AudioClip>("Sounds/" + name);
        if (clip == null)
        {
            Debug.LogWarning("[Sfx] no clip at Resources/Sounds/" + name);
        }
        // Storing a null here means a later call returns it from the cache and Play bails out
        // silently.
        clips[name] = clip; // and remember the "no" too, so we only ever say it once
        return clip;
    }

    /// <summary>
    /// The object itself, or one put there on demand: players and fish are made
    /// in code, and neither of them ever fired a sound before for want of one.
    /// </summary>
    static AudioSource Source(GameObject on)
    {
        int id = on.GetInstanceID();
        AudioSource source;
        // A cached source compares equal to null once its object is destroyed, so the lookup falls
        // through and finds or adds a fresh one.
        if (sources.TryGetValue(id, out source) && source != null) return source;

        source = on.GetComponent<AudioSource>();
        if (source == null)
        {
            source = on.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 0f; // 2D, because you are always looking at them
        }
        sources[id] = source;
        return source;
    }
}
