// Stand-in for UnityEngine (animation): the Animator keeps parameters, layer weights, IK goals and a current state
// name per layer. No clips run: a state is entered by Play/CrossFade (the host does what a controller would do).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        internal string layerName, stateName;
        public bool IsName(string name) => name == stateName || name == layerName + "." + stateName;
    }

    public class Animator : Behaviour
    {
        public Avatar avatar;
        public bool animatePhysics;
        // Stand-in only: the root motion of a frame is the host's part (no clips run); OnAnimatorMove reads it.
        [NonSerialized] public Vector3 deltaPosition;
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, string> states = new Dictionary<int, string>();
        [NonSerialized] readonly Vector3[] ikPos = new Vector3[4];
        [NonSerialized] readonly float[] ikPosW = new float[4];

        // Triggers are bools that stay set (a transition would consume them; that is the host's part).
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) => bools[name] = true;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0;

        public void SetLayerWeight(int layer, float weight) => weights[layer] = weight;

        public void Play(string stateName, int layer = -1) => states[Math.Max(layer, 0)] = stateName;
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => Play(stateName, layer);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
            => new AnimatorStateInfo { layerName = layer == 0 ? "Base Layer" : "Layer " + layer, stateName = states.TryGetValue(layer, out var s) ? s : null };

        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) => ikPos[(int)goal] = position;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPos[(int)goal];
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPosW[(int)goal] = value;
        public float GetIKPositionWeight(AvatarIKGoal goal) => ikPosW[(int)goal];

        // Each frame after Update the animation pass sends OnAnimatorMove and OnAnimatorIK(0) to the scripts
        // on an enabled animator's object.
        static readonly List<Animator> all = new List<Animator>();
        static Animator()
        {
            Engine.tweenUpdate += Pass;
            Engine.onReset += all.Clear;
        }
        public Animator() => all.Add(this);
        static void Pass()
        {
            all.RemoveAll(a => a.destroyed);
            foreach (var a in all.ToArray())
            {
                if (!a || !a.gameObject || !a.isActiveAndEnabled) continue;
                foreach (var msg in new[] { "OnAnimatorMove", "OnAnimatorIK" })
                    foreach (var c in a.gameObject.components.ToArray())
                        if (c is MonoBehaviour b && b.onEnabled && !b.destroyed) Engine.Send(b, msg, msg == "OnAnimatorIK" ? (object)0 : null);
            }
        }
    }

    public class Avatar : Object { public HumanDescription humanDescription; }
    public struct HumanDescription { public SkeletonBone[] skeleton; }
    public struct SkeletonBone { public string name; public Vector3 position; public Quaternion rotation; }
}
