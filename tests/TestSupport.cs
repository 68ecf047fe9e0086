using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared helpers: every test starts from a fresh engine and builds its objects the way a scene holds them.
public abstract class EngineTest
{
    protected EngineTest() => Engine.Reset();

    // Builds an object as a scene would: inactive, component added, serialized fields filled, then activated.
    public static T Make<T>(Action<T> fill = null, Transform parent = null, string name = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        go.SetActive(false);
        if (parent) go.transform.SetParent(parent, false);
        var c = go.AddComponent<T>();
        fill?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // Sets or reads a private serialized field, as the inspector would.
    public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);
    public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);
    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(name);
    }
}
