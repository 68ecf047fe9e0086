// Stand-in for the Visual Effect Graph (UnityEngine.VFX): a visual effect records the events sent to it (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        // Stand-in only: every event sent, in order, for the host or a test to read. Play sends "OnPlay".
        [NonSerialized] public readonly List<string> sentEvents = new List<string>();
        public void SendEvent(string eventName) => sentEvents.Add(eventName);
        public void Play() => SendEvent("OnPlay");
    }
}
