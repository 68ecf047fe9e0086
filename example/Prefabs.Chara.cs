using LORMEZA;
using TMPro;
using UnityEngine;

public static partial class Prefabs
{
    /// <summary>
    /// The player prefab (SharedData.playerCharacter): a Chara marked player with its PlayerController.
    /// letters are letter prefabs, each put in the name's slot of its letter (LetterC in C).
    /// </summary>
    public static PlayerController Player(params Letter[] letters)
    {
        var chara = Character("Player", letters);
        chara.tag = "Player";
        chara.player = true;
        var controller = chara.gameObject.AddComponent<PlayerController>();
        Engine.MakeAsset(chara.gameObject);
        return controller;
    }

    /// <summary>
    /// The NPC prefab (SharedData.npcCharacter); the profile gives its name and looks.
    /// </summary>
    public static NPC Npc(CharacterProfile profile = null, params Letter[] letters)
    {
        var chara = Character("NPC", letters);
        chara.profile = profile;
        var npc = chara.gameObject.AddComponent<NPC>();
        Engine.MakeAsset(chara.gameObject);
        return npc;
    }

    /// <summary>
    /// A body 2 high with its animator, hands, hip and pocket, and the floating name above it. The
    /// stand-in's physics has no floors to stand on, so the body has no gravity.
    /// </summary>
    static Chara Character(string name, Letter[] letters)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        var t = root.transform;
        var rb = root.AddComponent<Rigidbody>();
        rb.useGravity = false;
        root.AddComponent<CapsuleCollider>().center = Vector3.up;
        root.AddComponent<Animator>();
        var chara = root.AddComponent<Chara>();
        chara.rb = rb;
        chara.rightHand = Child(t, "Right Hand").transform;
        chara.rightHand.localPosition = new Vector3(0.4f, 1, 0.3f);
        chara.hip = Child(t, "Hip").transform;
        chara.hip.localPosition = Vector3.up;
        chara.pocket = Child(t, "Pocket").transform;
        chara.pocket.localPosition = new Vector3(-0.3f, 1, 0);

        var nameText = chara.nameText = Add<NameText>(t, "Name");
        nameText.transform.localPosition = Vector3.up * 2.5f;
        nameText.chara = chara;
        nameText.tmPro = nameText.gameObject.AddComponent<TextMeshPro>();
        foreach (var letter in letters)
            nameText.letterPrefabs[letter.GetType().Name[6] - 'A'] = letter;
        return chara;
    }
}
