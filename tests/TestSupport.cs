using System;
using LORMEZA;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared helpers: every test starts from a fresh engine and builds its objects the way a scene holds them.
public abstract class EngineTest
{
    protected EngineTest()
    {
        Engine.Reset();
        System.IO.File.Delete(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));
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

// Letters are used from a player's name through its quick actions, as the game does.
public abstract class LetterTest : EngineTest
{
    protected static Chara Player(string name, PlayerController prefab)
    {
        var gm = Game();
        gm.playerName = name;
        gm.sharedData.playerCharacter = prefab;
        var player = UnityEngine.Object.Instantiate(prefab).GetComponent<Chara>();
        Engine.Step(1);
        return player;
    }
    protected static Chara Player(string name, params Letter[] letters) => Player(name, Prefabs.Player(letters));

    // A letter prefab: T on a root (unit scale when out), filled as the inspector would.
    protected static T Prefab<T>(Action<T> fill) where T : Letter
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var letter = go.AddComponent<T>();
        typeof(T).GetField("lerpScale").SetValue(letter, Vector3.one);
        fill(letter);
        Engine.MakeAsset(go);
        return letter;
    }

    protected static T Box<T>(T col, float size, bool trigger = true, bool on = true) where T : Collider
    {
        (col.isTrigger, col.enabled) = (trigger, on);
        if (col is BoxCollider b) b.size = Vector3.one * size;
        return col;
    }

    // A static body of the given size at pos, with T on it.
    protected static T Body<T>(Vector3 pos, float size = 0.3f, bool trigger = false) where T : Component => Make<T>(c =>
    {
        c.transform.position = pos;
        Box(c as Collider ?? c.gameObject.AddComponent<BoxCollider>(), size, trigger);
    });

    protected static void Press(int n) => InputAction.Press("Gameplay/QuickAction" + n);
    protected static void Release(int n) => InputAction.Release("Gameplay/QuickAction" + n);

    // The letter came back once: the used one is gone, a fresh one rests in its slot and nothing is held.
    protected static void AssertBack(Chara chara, Letter used, int pos)
    {
        var fresh = chara.nameText.letters[pos];
        Assert.True(used == null && fresh != null && fresh.owner == null);
        Assert.Same(chara.nameText.transform, fresh.transform.parent);
        Assert.Empty(chara.heldLetters);
    }
}
