// Stand-in for UnityEngine (audio): no sound device; sources keep their clip, volume, pitch and playing state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The host (a test or the start) makes clips with `new AudioClip { name = ... }`.
    public class AudioClip : Object { }

    // A source plays until Stop (no clip lengths are known).
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        [NonSerialized] public float time;
        [NonSerialized] bool playing;
        // Stand-in only: every clip Play was called with, in order (null when the source had none), for tests.
        [NonSerialized] public List<AudioClip> playedClips = new List<AudioClip>();
        public bool isPlaying => playing && isActiveAndEnabled;
        public void Play() { playedClips.Add(clip); playing = clip && isActiveAndEnabled; time = 0; }
        public void Stop() { playing = false; time = 0; }
    }

    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency = 5000; }
    public class AudioDistortionFilter : Behaviour { }
}

namespace UnityEngine.Audio
{
    // Every parameter is treated as exposed: SetFloat stores it; GetFloat says whether one was set.
    public class AudioMixer : Object
    {
        [NonSerialized] readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
