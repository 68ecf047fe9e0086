// Stand-in for the Core RP Library (UnityEngine.Rendering): post-process volumes keep their values (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            // OfType also matches subclasses of T, while the Core RP Library's TryGet matches only
            // the exact type.
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;
        public bool overrideState;

        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    [Serializable]
    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) => this.min = min;
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
}
