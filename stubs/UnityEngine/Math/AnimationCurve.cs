// Stand-in for UnityEngine (core): AnimationCurve and Keyframe (cubic Hermite between keys, clamped ends).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        // Sorted by time.
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
        }

        public int length => keys.Length;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>
        /// keys is the curve's own array, so writing to it changes the curve at once and is not
        /// re-sorted; Unity's keys property returns a copy.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            int n = keys.Length - 1;
            if (t >= keys[n].time) return keys[n].value;
            int i = 1;
            while (keys[i].time < t) i++;
            Keyframe k0 = keys[i - 1], k1 = keys[i];
            float dt = k1.time - k0.time, m0 = k0.outTangent, m1 = k1.inTangent;
            if (dt <= 0f || float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value; // stepped
            float s = (t - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * m0
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * m1;
        }
    }
}
