// Stand-in for UnityEngine (core): ScriptableObject assets.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            // For an abstract type, Activator throws here, while Unity logs a message and returns
            // null.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.Init(so);
            so.name = "";
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }
}
