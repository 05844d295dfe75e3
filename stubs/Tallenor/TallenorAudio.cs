// Replacement for the maker's audio helper: plays Resources clips on AudioSources, shared or the target's own.
using System.Collections.Generic;
using TabTale;
using UnityEngine;

/// <summary>
/// Sounds by Resources path (an AudioClip) or by TallenorAudioID ("sound_effect/" + the id lower-cased).
/// Shared sounds play on AudioSources of one kept object "TallenorAudio", made on first use.
/// A null target is a no-op.
/// </summary>
public static class TallenorAudio
{
    static GameObject s_Root;
    /// <summary>Sources paused by PauseSound / PauseAll, resumed by the matching unpause.</summary>
    static readonly HashSet<AudioSource> s_SoundPaused = new HashSet<AudioSource>();
    static readonly HashSet<AudioSource> s_AllPaused = new HashSet<AudioSource>();
    /// <summary>Every source this helper has started; what PauseAll reaches (the engine stand-in cannot list a scene's sources).</summary>
    static readonly HashSet<AudioSource> s_Started = new HashSet<AudioSource>();

    public static bool IsOn { get; } = true;

    /// <summary>Only kept: the background music itself lives in the MusicManager.</summary>
    public static bool BgMusicPaused { get; private set; }

    /// <summary>Plays on a shared source that is free (not playing, not paused), else on a new one.</summary>
    public static void PlaySound(string path, bool loop = false)
    {
        AudioSource source = FreeSharedSource();
        source.clip = Resources.Load<AudioClip>(path);
        StartSource(source, loop);
    }

    /// <summary>None plays nothing.</summary>
    public static void PlaySound(TallenorAudioID id, bool loop = false)
    {
        if (id != TallenorAudioID.None)
        {
            PlaySound(PathOf(id), loop);
        }
    }

    /// <summary>Plays on the target's own AudioSource, added if missing.</summary>
    public static void PlayOnTarget(GameObject target, string path, bool loop)
    {
        if (target == null)
        {
            return;
        }
        AudioSource source = target.GetComponent<AudioSource>();
        if (source == null)
        {
            source = target.AddComponent<AudioSource>();
        }
        source.clip = Resources.Load<AudioClip>(path);
        StartSource(source, loop);
    }

    public static void PlayOnTarget(GameObject target, TallenorAudioID id, bool loop)
    {
        if (id != TallenorAudioID.None)
        {
            PlayOnTarget(target, PathOf(id), loop);
        }
    }

    /// <summary>Plays the clip that the target's AudioSource (on it, else in its children) already holds.</summary>
    public static void PlayTargetSound(GameObject target, bool loop)
    {
        if (target == null)
        {
            return;
        }
        AudioSource source = target.GetComponentInChildren<AudioSource>(true);
        if (source != null)
        {
            StartSource(source, loop);
        }
    }

    /// <summary>Pauses the playing AudioSources on the target and its children, or resumes them.</summary>
    public static void PauseOnTarget(GameObject target, bool pause)
    {
        if (target == null)
        {
            return;
        }
        foreach (AudioSource source in target.GetComponentsInChildren<AudioSource>(true))
        {
            SetPaused(source, pause);
        }
    }

    /// <summary>Stops the target's own AudioSources (not its children's).</summary>
    public static void StopOnTarget(GameObject target)
    {
        if (target == null)
        {
            return;
        }
        foreach (AudioSource source in target.GetComponents<AudioSource>())
        {
            source.Stop();
        }
    }

    /// <summary>Stops every shared sound.</summary>
    public static void StopSound()
    {
        foreach (AudioSource source in SharedSources())
        {
            source.Stop();
            s_SoundPaused.Remove(source);
        }
    }

    /// <summary>Pauses the playing shared sounds, or resumes the ones this paused.</summary>
    public static void PauseSound(bool pause)
    {
        PauseGroup(SharedSources(), s_SoundPaused, pause);
    }

    /// <summary>Pauses every playing AudioSource started through this helper (shared or on targets), or resumes the ones this paused.</summary>
    public static void PauseAll(bool pause)
    {
        PauseGroup(AllSources(), s_AllPaused, pause);
    }

    public static void PauseBgMusic(bool pause)
    {
        BgMusicPaused = pause;
    }

    static string PathOf(TallenorAudioID id)
    {
        return "sound_effect/" + id.ToString().ToLower();
    }

    static void StartSource(AudioSource source, bool loop)
    {
        source.loop = loop;
        source.Play();
        s_Started.Add(source);
    }

    static void SetPaused(AudioSource source, bool pause)
    {
        if (!pause)
        {
            source.UnPause();
        }
        else if (source.isPlaying)
        {
            source.Pause();
        }
    }

    static void PauseGroup(IEnumerable<AudioSource> sources, HashSet<AudioSource> paused, bool pause)
    {
        if (pause)
        {
            foreach (AudioSource source in sources)
            {
                if (source.isPlaying)
                {
                    source.Pause();
                    paused.Add(source);
                }
            }
            return;
        }
        foreach (AudioSource source in paused)
        {
            if (source != null)
            {
                source.UnPause();
            }
        }
        paused.Clear();
    }

    static AudioSource[] SharedSources()
    {
        return s_Root == null ? new AudioSource[0] : s_Root.GetComponents<AudioSource>();
    }

    static AudioSource FreeSharedSource()
    {
        if (s_Root == null)
        {
            s_Root = new GameObject("TallenorAudio");
            Object.DontDestroyOnLoad(s_Root);
        }
        foreach (AudioSource source in s_Root.GetComponents<AudioSource>())
        {
            if (!source.isPlaying && !s_SoundPaused.Contains(source) && !s_AllPaused.Contains(source))
            {
                return source;
            }
        }
        return s_Root.AddComponent<AudioSource>();
    }

    /// <summary>The live sources this helper has started (destroyed ones are dropped).</summary>
    static List<AudioSource> AllSources()
    {
        s_Started.RemoveWhere(source => source == null);
        return new List<AudioSource>(s_Started);
    }
}
