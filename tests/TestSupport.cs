using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared helpers: every test starts from a fresh engine and builds its objects the way a scene holds them.
public abstract class EngineTest
{
    protected EngineTest()
    {
        Engine.Reset();
        LORMEZA.GameManager.saveLocation = null;
        LORMEZA.GameManager.chosenCharacterOptions = null;
    }

    // The running GameManager, instantiated from the prefab the start registers.
    public static LORMEZA.GameManager Game(LORMEZA.SharedData sharedData = null)
        => UnityEngine.Object.Instantiate(Prefabs.GameManager(sharedData)).GetComponent<LORMEZA.GameManager>();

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
}
