/*
 * Exercises the quick actions of letters A to H end to end: each test spells a player's name from
 * letter prefabs, presses and releases numbered keys, advances the engine by frames or seconds,
 * and asserts on animator flags, velocities, colliders, hit points and spawned objects. The
 * factory methods fill the fields each letter reads, so the prefabs serve as fully configured
 * templates. Most tests end with Returned, which checks that the letter came back to its slot. The
 * Run waits are tuned to fireTime, holdTime, cloneActiveTime, maxTime and fallTime set in the
 * factories, so changing one of those needs the matching waits changed too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CharacterCreator;
using LORMEZA;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

// Letters A to H: each used from a player's name through its quick action, as the game does.
public class LettersAToHTests : LetterTest
{

    // A prefab: T on an inactive root, filled as the inspector would, kept as an asset.
    static new T Prefab<T>(Action<T> fill = null) where T : Component
    {
        // Declared with new, this hides the base class's Prefab within these tests.
        var go = new GameObject(typeof(T).Name);
        // The root goes inactive before AddComponent, so Unity does not run T's Awake or OnEnable
        // until fill has set the fields those methods read.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        fill?.Invoke(c);
        Engine.MakeAsset(go);
        return c;
    }

    // Letters land at full scale.
    static T Letter<T>(Vector3 lerpPos, Action<T> fill) where T : Letter => Prefab<T>(l =>
    {
        // The fields are found by name through reflection, so lerpPos and lerpScale must stay
        // public fields on T or GetField returns null and SetValue throws. Both are set before
        // fill runs, so fill can override them, as H does with a half scale.
        typeof(T).GetField("lerpPos").SetValue(l, lerpPos);
        typeof(T).GetField("lerpScale").SetValue(l, Vector3.one);
        fill(l);
    });

    /// <summary>
    /// Adds a named part through Prefabs.Add and sets its localPosition to pos, which is the origin
    /// when pos is left out.
    /// </summary>
    static T Part<T>(Component parent, string name, Vector3 pos = default) where T : Component
    {
        var part = Prefabs.Add<T>(parent.transform, name);
        part.transform.localPosition = pos;
        return part;
    }

    /// <summary>
    /// Gives a scene object a box body of the given size at a world position, then lets fill finish
    /// it.
    /// </summary>
    static T Body<T>(Vector3 pos, Vector3 size, Action<T> fill = null) where T : Component => Make<T>(c =>
    {
        c.transform.position = pos;
        // When T is itself a BoxCollider it is reused as the body, so Body<BoxCollider> ends up
        // with one collider, not two.
        var box = c as BoxCollider ?? c.gameObject.AddComponent<BoxCollider>();
        box.size = size;
        fill?.Invoke(c);
    });

    static Material Mat(string name) => new Material { name = name };

    // Besides coming back once, nothing else of the name is out.
    static void Returned(Chara chara, int pos, Letter used)
    {
        AssertBack(chara, used, pos);
        // The non-null slots in the name's letter list must match the Letter components actually
        // under the name text, so a spare copy left there fails the test.
        Assert.Equal(chara.nameText.letters.Count(l => l != null), chara.nameText.GetComponentsInChildren<Letter>().Length);
    }

    /// <summary>
    /// Compares by distance with a 0.01 tolerance, because positions and velocities come from
    /// physics and interpolation, not exact arithmetic.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"{expected} != {actual}");

    static LetterA A() => Letter<LetterA>(new Vector3(0, 1, 1), a =>
    {
        a.lerpRot = new Vector3(90, 0, 0);
        a.fireTime = 0.3f;
        var rb = a.gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        a.projectile = a.gameObject.AddComponent<StraightProjectile>();
        a.col = a.gameObject.AddComponent<BoxCollider>();
        a.trigger = a.gameObject.AddComponent<BoxCollider>();
        a.trigger.isTrigger = true;
        // Both the solid collider and the trigger start disabled. The test expects the throw to
        // turn on whatever the letter needs in flight.
        a.col.enabled = a.trigger.enabled = false;
        a.trails = Prefabs.Child(a.transform, "Trails");
        a.trails.SetActive(false);
        a.leftHandGoal = Prefabs.Child(a.transform, "Left Hand").transform;
        a.rightHandGoal = Prefabs.Child(a.transform, "Right Hand").transform;
    });

    [Fact]
    public void CHARA_ThrowABouncingLetter()
    {
        // The wall is a Chara with a box body two to three units beyond the letter's held spot, so
        // it can both bounce the letter and take damage.
        var player = Player("A", A());
        var wall = Body<Chara>(new Vector3(0, 1, 4), Vector3.one);
        var a = (LetterA)player.nameText.letters[0];
        var anim = player.GetComponent<Animator>();
        // Holding key 1 for a second raises the hands and gives full left-hand IK weight while the
        // A is carried.
        Press(1);
        Engine.Run(1);
        Assert.True(anim.GetBool("handsInFront"));
        Assert.Equal(1, anim.GetIKPositionWeight(AvatarIKGoal.LeftHand));

        Release(1);
        Engine.Step(2);
        // Two frames after release, the letter flies straight ahead at 10 units per second.
        Near(new Vector3(0, 0, 10), a.projectile.velocity);
        Assert.False(anim.GetBool("handsInFront"));
        Assert.Equal(0, anim.GetIKPositionWeight(AvatarIKGoal.LeftHand));
        Engine.Run(0.25f);
        // The wall closes a gap of a couple of units within 0.25 s at 10 units per second, so by
        // then the velocity has flipped to -10 along z.
        Near(new Vector3(0, 0, -10), a.projectile.velocity);
        // Both hit-point values sit in one tuple so a failure shows them together.
        Assert.Equal((5, 6), (wall.currentHP, player.currentHP));
        Engine.Run(0.7f);
        Returned(player, 0, a);
    }

    // The player prefab with a body of one part (two material slots), and the "defaultPlayer" looks that dress it.
    static PlayerController Dressed(out CharacterProfile looks, params Letter[] letters)
    {
        // The single body option has a skinned mesh with two empty material slots. The clone test
        // depends on that count of two.
        var prefab = Prefabs.Player(letters);
        var body = Prefabs.Asset<CharacterMeshOption>("Body");
        body.mesh = Prefab<SkinnedMeshRenderer>(m => m.sharedMaterials = new Material[2]);
        body.materialOptions = new[] { new MaterialOption { material = Mat("Cloth") } };
        // Empty arrays stand in for no constraints, so the mesh options never hold null lists.
        body.requiredOtherMeshes = body.disallowedOtherMeshes = new CharacterMeshOption[0];
        var created = prefab.GetComponent<Chara>().createdChara = prefab.gameObject.AddComponent<CreatedCharacter>();
        created.referenceBones = new Transform[0];
        created.options = Prefabs.Asset<CharacterOptions>("Options");
        // The option is filed under the Eyes type, and the looks below choose option 0 with
        // material 0 of that same type.
        created.options.options = new GenericDictionary<CharacterMeshOptionType, CharacterMeshOption[]> { { CharacterMeshOptionType.Eyes, new[] { body } } };
        created.options.skinMaterialOptions = new[] { new SkinOption { material = Mat("Skin") } };
        looks = Prefabs.Asset<CharacterProfile>("Default Player");
        looks.chosenOptions = new SerializeableChosenOptions(new List<SerializeableChosenOption> { new SerializeableChosenOption(0, 0, CharacterMeshOptionType.Eyes) }, 0);
        return prefab;
    }

    static LetterB B() => Letter<LetterB>(new Vector3(0, 1, 1), b =>
    {
        b.cloneActiveTime = 1;
        b.effect = Prefabs.Child(b.transform, "Effect").transform;
        b.cloneMaterial = Mat("Clone");
        b.rend = b.gameObject.AddComponent<MeshRenderer>();
        b.rend.sharedMaterial = Mat("B");
        b.redMat = Mat("Red");
    });

    [Fact]
    public void CHARB_CloneYourself()
    {
        // The static chosen options are cleared, so only the looks registered under defaultPlayer
        // below can dress the clone.
        GameManager.chosenCharacterOptions = null;
        var player = Player("BOB", Dressed(out var looks, B()));
        GameManager.instance.sharedData.characters["defaultPlayer"] = looks;
        var b = (LetterB)player.nameText.letters[0];
        Press(1);
        Engine.Run(1.1f);
        // Single also asserts that exactly one other Chara exists, so a second clone fails here.
        var clone = Object.FindObjectsByType<Chara>(FindObjectsSortMode.None).Single(c => c != player);
        Assert.True(clone.clone && clone.player);
        // The clone carries the name with the used B's slot blanked.
        Assert.Equal(" OB", clone.charaName);
        Assert.True(player.GetBlock() && clone.GetBlock());
        var mats = clone.createdChara.renderers.SelectMany(r => r.sharedMaterials).ToArray();
        Assert.Equal(2, mats.Length);
        // Every material slot on the clone, both of the body's two, must be the clone material.
        Assert.All(mats, m => Assert.Same(b.cloneMaterial, m));

        // At 1.6 s the block has ended on both characters. With cloneActiveTime at 1, the clone is
        // gone by 2.6 s.
        Engine.Run(0.5f);
        Assert.False(player.GetBlock() || clone.GetBlock());
        Engine.Run(1);
        // Unity's == reports destroyed objects as null, so this checks that the clone was
        // destroyed.
        Assert.True(clone == null);
        Engine.Run(0.6f);
        Returned(player, 0, b);
    }

    static LetterC C() => Letter<LetterC>(new Vector3(0, 1, 2), c =>
    {
        c.holdTime = 1;
        c.anim = c.gameObject.AddComponent<Animator>();
        // Two barrier colliders, one unit above and one below the letter, both start disabled.
        c.colliders = new[] { Part<BoxCollider>(c, "Top", Vector3.up), Part<BoxCollider>(c, "Bottom", Vector3.down) };
        foreach (var col in c.colliders) col.enabled = false;
    });

    [Fact]
    public void CHARC_UnravelBarrier()
    {
        var player = Player("C", C());
        var c = (LetterC)player.nameText.letters[0];
        Press(1);
        // A tap, not a hold, unravels the C at its spot.
        Release(1);
        Engine.Run(0.6f);
        Assert.True(c.anim.GetBool("Unravel") && !c.anim.GetBool("Ravel"));
        Assert.All(c.colliders, col => Assert.True(col.enabled));
        var spot = c.transform.position;
        // The player moves away, so the next assertions show that the barrier stays where it was
        // put.
        player.transform.position = new Vector3(3, 0, 0);

        Engine.Run(1);
        Assert.True(c.anim.GetBool("Ravel"));
        Assert.All(c.colliders, col => Assert.True(col.enabled));
        Assert.Equal(spot, c.transform.position);
        Engine.Run(0.5f);
        // With holdTime at 1, the barrier stays solid through the Ravel animation and drops its
        // colliders only half a second later.
        Assert.All(c.colliders, col => Assert.False(col.enabled));
        Engine.Run(0.6f);
        Returned(player, 0, c);
    }

    // The host's part: the floor stops what falls on it (the stand-in's physics has no collision response).
    class Floor : MonoBehaviour
    {
        /// <summary>
        /// Zeroing the velocity of the rigidbody that hits the floor stops the dropped D at the
        /// floor, so the test sees exactly one impact.
        /// </summary>
        void OnCollisionEnter(Collision hit) => hit.collider.attachedRigidbody.linearVelocity = Vector3.zero;
    }

    static LetterD D() => Letter<LetterD>(new Vector3(0, 2, 1.5f), d =>
    {
        d.fallTime = 0.5f;
        d.rb = d.gameObject.AddComponent<Rigidbody>();
        d.rb.useGravity = false;
        d.mainCollider = d.gameObject.AddComponent<BoxCollider>();
        // The damage trigger sits half a unit below the letter, on the side that lands.
        d.damageCollider = Part<BoxCollider>(d, "Damage", Vector3.down * 0.5f);
        d.damageCollider.isTrigger = true;
        d.damager = d.damageCollider.gameObject.AddComponent<Damager>();
        d.feedback = d.gameObject.AddComponent<MMF_Player>();
        d.onImpact = new UnityEvent();
    });

    [Fact]
    public void CHARD_CrushingDrop()
    {
        var player = Player("D", D());
        // The floor box is one unit thick, centred half a unit down, so its top lies at y = 0
        // under the letter's spot.
        Body<Floor>(new Vector3(0, -0.5f, 1.5f), new Vector3(4, 1, 4));
        var d = (LetterD)player.nameText.letters[0];
        int impacts = 0;
        d.onImpact.AddListener(() => impacts++);
        var anim = player.GetComponent<Animator>();
        Press(1);
        Engine.Run(2);
        Assert.True(anim.GetBool("handsUp"));
        // While held, the D hovers at its lerp position, two units up.
        Near(new Vector3(0, 2, 1.5f), d.transform.position);

        Release(1);
        Engine.Step(2);
        Assert.False(anim.GetBool("handsUp"));
        // Two frames after release, the D falls at exactly 10 units per second, without gravity,
        // so an exact comparison is used.
        Assert.Equal(new Vector3(0, -10, 0), d.rb.linearVelocity);
        Engine.Run(0.6f);
        Assert.Equal((1, 1), (d.feedback.playCount, impacts));
        // After landing, the D stops dealing damage and its body turns kinematic.
        Assert.True(!d.damager.enabled && d.rb.isKinematic);
        Engine.Run(0.6f);
        Returned(player, 0, d);
    }

    [Fact]
    public void AHeldLetterSendsTheNextHeldOneStraightBack()
    {
        var player = Player("AD", A(), D());
        var a = player.nameText.letters[0];
        var d = player.nameText.letters[1];
        Press(1);
        // The second press comes while A is still held.
        Engine.Step(1);
        Press(2);
        Engine.Step(1);
        // The D taken out is destroyed, and slot 1 again holds a letter with no owner.
        Assert.True(d == null && player.nameText.letters[1].owner == null);
        Assert.Equal(new[] { a }, player.heldLetters);
    }

    static LetterE E() => Letter<LetterE>(new Vector3(0, 0, 2), e =>
    {
        e.maxTime = 1;
        e.anim = e.gameObject.AddComponent<Animator>();
        e.boxCollider = e.gameObject.AddComponent<BoxCollider>();
        // A 2 by 2 footprint one unit tall, trigger-only and off until the trap springs.
        e.boxCollider.size = new Vector3(2, 1, 2);
        e.boxCollider.isTrigger = true;
        e.boxCollider.enabled = false;
        e.onHit = new UnityEvent();
        e.noHitAud = Part<AudioSource>(e, "No Hit");
        e.hitAud = Part<AudioSource>(e, "Hit");
        e.rend = e.gameObject.AddComponent<MeshRenderer>();
        e.rend.sharedMaterial = Mat("E");
        e.redMat = Mat("Red");
    });

    /// <summary>
    /// Builds a box body that moves on its own. When it is a SimpleImpactable, its rb field is
    /// wired to the new rigidbody.
    /// </summary>
    static T Mover<T>(Vector3 pos, bool trigger, Vector3 velocity) where T : Component => Body<T>(pos, Vector3.one, c =>
    {
        var rb = c.gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.linearVelocity = velocity;
        c.GetComponent<BoxCollider>().isTrigger = trigger;
        // Only SimpleImpactable gets its rb field set. A plain BoxCollider body just moves.
        if (c is SimpleImpactable s) s.rb = rb;
    });

    [Fact]
    public void CHARE_BuriedSpringTrap()
    {
        var player = Player("E", E());
        // A trigger box sits right on the E's spot. It is not an impactable, so the trap springs
        // empty.
        Mover<BoxCollider>(new Vector3(0, 0, 2), true, Vector3.zero);
        var e = (LetterE)player.nameText.letters[0];
        Press(1);
        Release(1);
        Engine.Run(1.6f);
        Assert.True(e.anim.GetBool("Bury") && e.anim.GetBool("Activate"));
        // One empty spring plays the no-hit sound only.
        Assert.Equal((1, 0), (e.noHitAud.playedClips.Count, e.hitAud.playedClips.Count));
        Engine.Run(2.6f);
        Returned(player, 0, e);

        // The slot is read again after the return rather than reusing e.
        e = (LetterE)player.nameText.letters[0];
        int hits = 0;
        e.onHit.AddListener(() => hits++);
        Press(1);
        // Held down, the E stays buried and waits instead of springing at once.
        Engine.Run(0.6f);
        Assert.True(e.anim.GetBool("Bury") && !e.anim.GetBool("Activate"));
        // The walker starts two units to the side and moves toward the trap at 2 units per second.
        var walker = Mover<SimpleImpactable>(new Vector3(2, 0.3f, 2), false, new Vector3(-2, 0, 0));
        Engine.Run(0.5f);
        Assert.Equal((0, 1, 1), (e.noHitAud.playedClips.Count, e.hitAud.playedClips.Count, hits));
        // On a hit the spring becomes solid, no longer a trigger.
        Assert.True(e.anim.GetBool("Activate") && !e.boxCollider.isTrigger);
        // The walker is flung back along +x at 8 units per second.
        Near(new Vector3(8, 0, 0), walker.rb.linearVelocity);
        Engine.Run(2.6f);
        Returned(player, 0, e);
    }

    static LetterF F() => Letter<LetterF>(new Vector3(1, 1, 1), f =>
    {
        f.fireTime = 1;
        f.bullet = Prefab<StraightProjectile>();
        f.pivot = Prefabs.Child(f.transform, "Pivot").transform;
        // The pivot sits one unit to the letter's left, which sets the spin radius checked below.
        f.pivot.localPosition = Vector3.left;
        f.bulletSpawn = Prefabs.Child(f.transform, "Spawn").transform;
        f.audioSource = f.gameObject.AddComponent<AudioSource>();
        f.rend = f.gameObject.AddComponent<MeshRenderer>();
        f.rend.sharedMaterial = Mat("F");
        f.redMat = Mat("Red");
    });

    [Fact]
    public void CHARF_SpinningGun()
    {
        var player = Player("F", F());
        var f = (LetterF)player.nameText.letters[0];
        Press(1);
        Release(1);
        Engine.Run(0.6f);
        // Three frames between shots let the gun turn, so the two bullets leave in different
        // directions.
        for (int i = 0; i < 2; i++)
        {
            Press(1);
            Engine.Step(3);
            Release(1);
        }
        var shots = Object.FindObjectsByType<StraightProjectile>(FindObjectsSortMode.None);
        Assert.Equal(2, shots.Length);
        // Each bullet must name F's object as its source and fly along its own forward at
        // fireSpeed.
        Assert.All(shots, s => Assert.True(s.source == f.gameObject && (s.transform.forward * f.fireSpeed - s.velocity).magnitude < 0.01f));
        Assert.NotEqual(shots[0].velocity, shots[1].velocity);
        Assert.Equal(2, f.audioSource.playedClips.Count);

        // While spinning, the letter hangs under its pivot.
        Assert.Same(f.pivot, f.transform.parent);
        var at = f.transform.position;
        Engine.Run(0.2f);
        // It stays one unit from the pivot, to three decimal places, while it travels more than
        // 0.2 units in 0.2 s.
        Assert.Equal(1, Vector3.Distance(f.pivot.position, f.transform.position), 3);
        Assert.True(Vector3.Distance(at, f.transform.position) > 0.2f);
        Engine.Run(1.4f);
        Returned(player, 0, f);
    }

    [Fact]
    public void ABlockedSpotFlashesRed()
    {
        var player = Player("BEF", B(), E(), F());
        var used = player.nameText.letters.ToArray();
        // The box spans x from -0.6 to 1.6, y from 0.9 to 2.1 and z from -0.2 to 2.2, which takes
        // in the spots of B (0,1,1) and F (1,1,1).
        Body<BoxCollider>(new Vector3(0.5f, 1.5f, 1), new Vector3(2.2f, 1.2f, 2.4f));
        Press(1);
        Press(2);
        Press(3);
        Release(3);
        Engine.Run(0.55f);
        // At 0.55 s all three letters show the red material.
        Assert.All(used, l => Assert.Equal("Red", l.GetComponent<Renderer>().sharedMaterial.name));
        Engine.Run(0.2f);
        // By 0.75 s each is back to its own material.
        Assert.All(used, l => Assert.NotEqual("Red", l.GetComponent<Renderer>().sharedMaterial.name));
        Engine.Run(1);
        // Only the player remains, so the blocked B made no clone.
        Assert.Single(Object.FindObjectsByType<Chara>(FindObjectsSortMode.None));
        for (int i = 0; i < 3; i++) Returned(player, i, used[i]);
    }

    static LetterG G() => Letter<LetterG>(new Vector3(0, 1, 1), g =>
    {
        // A kinematic body with a large trigger lets the G catch things without being pushed.
        g.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var box = g.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * 3;
    });

    [Fact]
    public void CHARG_TrapAndHold()
    {
        var turret = Body<Turret>(new Vector3(0, 1, 5), Vector3.one, t =>
        {
            t.bullet = Prefab<StraightProjectile>();
            t.bulletSource = t.transform;
        });
        // Counts live bullets, so the test can compare the turret's fire before and after the
        // hold.
        int Shots() => Object.FindObjectsByType<StraightProjectile>(FindObjectsSortMode.None).Length;
        var player = Player("G", G());
        var g = (LetterG)player.nameText.letters[0];
        Press(1);
        Release(1);
        Engine.Run(0.8f);
        // By 0.8 s the G has moved onto the turret at (0,1,5).
        Near(new Vector3(0, 1, 5), g.transform.position);
        int shots = Shots();
        Engine.Run(1.5f);
        // While trapped, the turret spawns no new bullets.
        Assert.Equal(shots, Shots());

        Engine.Run(1.3f);
        Assert.True(Shots() > shots);
        Returned(player, 0, g);
        // When G lets go, the player is no longer restricted.
        Assert.False(player.isRestricted);
    }

    static LetterH H() => Letter<LetterH>(new Vector3(0, 2, 3), h =>
    {
        // This overrides the full scale that Letter set before fill.
        h.lerpScale = Vector3.one * 0.5f;
        h.holdTime = 1;
        var middle = Prefabs.Child(h.transform, "Middle");
        // Turned 90 degrees about y, the middle bar's local z runs along world x, so its length of
        // 6 spans both bones.
        middle.transform.localRotation = Quaternion.Euler(0, 90, 0);
        h.middleCollider = middle.AddComponent<BoxCollider>();
        h.middleCollider.size = new Vector3(0.4f, 2, 6);
        (h.leftBone, h.leftSpike, h.leftDamager, h.knockback1) = Bone(h, -1, middle);
        (h.rightBone, h.rightSpike, h.rightDamager, h.knockback2) = Bone(h, 1, middle);
    });

    // A bone with its own body, opening along its up (outward); it ignores the middle bar.
    static (Collider, Transform, Collider, Knockback) Bone(LetterH h, int side, GameObject middle)
    {
        // Each bone starts three units out on its side.
        var bone = Part<BoxCollider>(h, "Bone", Vector3.right * 3 * side);
        // Rotating by -90 times side about z turns the bone's up to +x for side 1 and to -x for
        // side -1, so up always points outward.
        bone.transform.localRotation = Quaternion.Euler(0, 0, -90 * side);
        bone.size = new Vector3(2, 0.4f, 0.4f);
        bone.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var hSide = bone.gameObject.AddComponent<HSide>();
        (hSide.letterH, hSide.rightSide, hSide.ignoreCollision) = (h, side > 0, middle);
        // The spike and knockback are children of the bone, so they move out with it.
        var spike = Part<BoxCollider>(bone, "Spike");
        spike.isTrigger = true;
        var knockback = Part<Knockback>(bone, "Knockback");
        // Knockback starts inactive. The test expects the spread to switch it on.
        knockback.gameObject.SetActive(false);
        return (bone, spike.transform, spike, knockback);
    }

    static Pot Pot(Vector3 pos) => Body<Pot>(pos, Vector3.one, p =>
    {
        p.rb = p.gameObject.AddComponent<Rigidbody>();
        p.rb.useGravity = false;
        // With no parts and an empty loot table, breaking the pot only shows its effect.
        p.parts = new Rigidbody[0];
        p.fx = Prefabs.Child(p.transform, "FX");
        // The effect child starts hidden, and the test later expects it shown and detached.
        p.fx.SetActive(false);
        p.loot = Prefabs.Asset<LootTable>("Loot");
        p.loot.loot = new LootTable.LootChance[0];
    });

    [Fact]
    public void CHARH_SpreadingBones()
    {
        var player = Player("H", H());
        var h = (LetterH)player.nameText.letters[0];
        // The pot sits in the path of the right bone.
        var pot = Pot(new Vector3(3.5f, 2, 3));
        var fx = pot.fx;
        Press(1);
        Release(1);
        Engine.Run(0.6f);
        // Both knockbacks are active at 0.6 s, yet the pot has not broken yet.
        Assert.True(h.knockback1.gameObject.activeSelf && h.knockback2.gameObject.activeSelf);
        Assert.True(pot != null);
        Engine.Run(1.9f);
        // The pot is destroyed, and its effect is shown and no longer parented, so it outlives the
        // pot.
        Assert.True(pot == null && fx.activeSelf && fx.transform.parent == null);
        Assert.InRange(h.leftBone.transform.position.x, -6.6f, -6.45f);
        Assert.InRange(h.rightBone.transform.position.x, 2.8f, 3.05f);
        // The bones end near x = -6.5 and x = 3, and the middle bar has stretched to about 26
        // units.
        Assert.InRange(h.middleCollider.size.z, 26, 26.25f);
        Engine.Run(3);
        Returned(player, 0, h);
    }

    [Fact]
    public void AnHStoppedOnItsWayOutReturnsFromWhereItStopped()
    {
        var player = Player("H", H());
        var h = player.nameText.letters[0];
        // A box just beyond the H's spot blocks its way out.
        Body<BoxCollider>(new Vector3(1.5f, 2, 2), Vector3.one);
        Press(1);
        float farthest = 0;
        // The loop stops after 90 frames or once the H is destroyed, whichever comes first.
        for (int i = 0; i < 90 && h != null; i++)
        {
            farthest = Mathf.Max(farthest, h.transform.position.z);
            Engine.Step(1);
        }
        // The farthest point reached stays between z = 1 and z = 2, short of the lerp target at z
        // = 3.
        Assert.InRange(farthest, 1, 2);
        Returned(player, 0, h);
    }
}
