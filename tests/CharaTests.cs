/*
 * Tests for the player and NPC characters, built from prefabs in a stepped engine: name letters
 * used as quick actions, projectiles, touch damage and knockback, movement blocks, interaction
 * prompts, hearts and death, and the small followers and camera helpers around a character.
 * Manager, Player, C and Body build a scene piece by piece. Each test then drives it with
 * simulated input (InputAction.Press/Release/SetValue) and time (Engine.Step for frames,
 * Engine.Run for seconds). Most tests need a GameManager to exist before the character's first
 * step, because the player's name and the hearts UI come from GameManager.instance.
 */
using System.Linq;
using System.Reflection;
using Cinemachine;
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;
using Object = UnityEngine.Object;

// Characters: the player and NPCs built from their prefabs, their letters, hits and the things around them.
public class CharaTests : EngineTest
{
    /// <summary>
    /// Builds a GameManager from its prefab and sets the player name right after Instantiate,
    /// before any Start has run, so a player created in the same frame is named from it.
    /// </summary>
    static GameManager Manager(string playerName)
    {
        // GameManager.instance is read throughout these tests, so each test that touches hearts,
        // blocks or the UI calls this first.
        var gm = Object.Instantiate(Prefabs.GameManager()).GetComponent<GameManager>();
        gm.playerName = playerName;
        return gm;
    }

    // The player in play, named by the manager, after its Start.
    static Chara Player(string name = "CAB", params Letter[] letters)
    {
        // The manager is created before the player prefab, so whatever the player reads from
        // GameManager at start-up already exists.
        Manager(name);
        var player = Object.Instantiate(Prefabs.Player(letters)).GetComponent<Chara>();
        // A single frame is enough for Start on both objects, so callers can read nameText.letters
        // right away.
        Engine.Step(1);
        return player;
    }

    // A letter C out for about 1.7 s (0.5 there, 0.2 unravelled, 0.5 to ravel, 0.5 back).
    static LetterC C()
    {
        // The object stays inactive while its fields are filled, so none of its own callbacks run
        // with anim or colliders still unset.
        var go = new GameObject("C");
        go.SetActive(false);
        var c = go.AddComponent<LetterC>();
        c.anim = go.AddComponent<Animator>();
        // An empty collider array lets the letter play out with nothing to hit.
        c.colliders = new BoxCollider[0];
        c.holdTime = 0.2f;
        Engine.MakeAsset(go);
        return c;
    }

    /// <summary>
    /// A scene object of type T at pos with a box collider; when T is BoxCollider, the component
    /// itself is the box, so no second collider is added.
    /// </summary>
    static T Body<T>(Vector3 pos, bool trigger = false) where T : Component => Make<T>(c =>
    {
        c.transform.position = pos;
        var box = c as BoxCollider ?? c.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = trigger;
    });

    [Fact]
    public void CHAR1_UseALetterOfTheName()
    {
        // Player "CAB" with only a C prefab, so slot 0 of the name holds a usable C letter.
        var player = Player("CAB", C());
        var c = player.nameText.letters[0];
        // The first press claims the letter for the player; the second press, after a release,
        // lets it go (released and newKeyEvent both set).
        InputAction.Press("Gameplay/QuickAction1");
        Assert.Same(player, c.owner);
        InputAction.Release("Gameplay/QuickAction1");
        InputAction.Press("Gameplay/QuickAction1");
        Assert.True(c.released && c.newKeyEvent);
        InputAction.Release("Gameplay/QuickAction1");

        // After 2 s the 1.7 s letter has been destroyed and a new unowned C sits back under the
        // name text.
        Engine.Run(2);
        var fresh = player.nameText.letters[0];
        Assert.True(c == null && fresh != null && fresh.owner == null);
        Assert.Same(player.nameText.transform, fresh.transform.parent);
        InputAction.Press("Gameplay/QuickAction1");
        Assert.Same(player, fresh.owner);
        // Even while the new letter is owned again, heldLetters stays empty.
        Assert.Empty(player.heldLetters);
    }

    [Fact]
    public void ALetterPastTheNameOrAPlainGlyphDoesNothing()
    {
        // In "PC" only the C has a prefab, so P is a plain glyph: QuickAction1 reaches slot 0,
        // where there is no letter object.
        var player = Player("PC", C());
        // Quick action 3 (index 2) is pointed at name index 9, past the end of a two-letter name,
        // so pressing it must change nothing.
        player.GetComponent<PlayerController>().AssignQuickAction(2, 9);
        InputAction.Press("Gameplay/QuickAction1");
        InputAction.Press("Gameplay/QuickAction3");
        Assert.Null(player.nameText.letters[0]);
        Assert.Equal(LetterType.P, player.GetLetter(0));
        Assert.Null(player.GetLetter(9));
        // Only index 1 (the C) can be picked at random while it is free; once it is owned the call
        // returns -1.
        Assert.Equal(1, player.nameText.GetRandomAvailableLetter());
        Assert.Null(player.nameText.letters[1].owner);

        InputAction.Press("Gameplay/QuickAction2");
        Assert.Same(player, player.nameText.letters[1].owner);
        Assert.Equal(-1, player.nameText.GetRandomAvailableLetter());
        // Using a letter leaves the displayed name text unchanged.
        Assert.Equal("PC", player.nameText.tmPro.text);
    }

    [Fact]
    public void KeyedBlocksStopLettersButALetterIsAlwaysLetGo()
    {
        var player = Player("C", C());
        // A keyed block makes TryLetter return null; clearing the same key lets letters through
        // again.
        player.SetBlock("cutscene", true);
        Assert.Null(player.TryLetter(0));
        player.SetBlock("cutscene", false);
        // blockExceptLetters makes GetBlock report true while still letting a letter key claim a
        // letter.
        player.blockExceptLetters = true;
        Assert.True(player.GetBlock());
        InputAction.Press("Gameplay/QuickAction1");
        var c = player.nameText.letters[0];
        Assert.Same(player, c.owner);

        // Even with the global manager block on, releasing the key still sets the letter free.
        GameManager.instance.SetBlock(true);
        InputAction.Release("Gameplay/QuickAction1");
        Assert.True(c.released);
    }

    [Fact]
    public void CHAR2_StraightProjectiles()
    {
        var go = new GameObject("Bullet");
        go.SetActive(false);
        // The shot prefab moves 5 units/s along its local x axis; the turret is turned 90° about
        // y, and the check below only compares speed, which must stay 5.
        var bullet = go.AddComponent<StraightProjectile>();
        bullet.velocity = new Vector3(5, 0, 0);
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<SphereCollider>().isTrigger = true;
        Engine.MakeAsset(go);
        var turret = Body<Turret>(Vector3.zero);
        turret.bullet = bullet;
        turret.bulletSource = turret.transform;
        turret.transform.rotation = Quaternion.Euler(0, 90, 0);

        Engine.Step(1);
        // One frame produces exactly one shot, which records the turret as its source.
        var shot = Object.FindObjectsByType<StraightProjectile>(FindObjectsSortMode.None).Single();
        Assert.Equal(5, shot.velocity.magnitude, 3);
        Assert.Same(turret.gameObject, shot.source);
        // The turret is switched off so no second shot joins the single one that the checks
        // follow.
        turret.enabled = false;

        // It overlaps its source all along and is not stopped by it.
        shot.SetMotion(new Vector3(0, 0, 3));
        Engine.Run(1);
        Assert.Equal(3, shot.transform.position.z, 2);
        // Reflecting sends z velocity from 3 to -3, keeping the speed even though the given vector
        // is 2 long, so after 1 s the shot is back at z 0.
        shot.Reflect(new Vector3(0, 0, -2));
        Engine.Run(1);
        Assert.Equal(0, shot.transform.position.z, 2);
        Assert.Equal(-3, shot.velocity.z, 3);
    }

    [Fact]
    public void CHAR3_PlainBullet()
    {
        var bullet = Make<Bullet>(b =>
        {
            b.rb = b.gameObject.AddComponent<Rigidbody>();
            b.transform.rotation = Quaternion.Euler(0, 45, 30);
        });
        // The expected velocity ignores the tilted rotation: 15 along world x.
        Assert.Equal(new Vector3(15, 0, 0), bullet.rb.linearVelocity);
    }

    [Fact]
    public void CHAR4_ThrownLanternBounces()
    {
        var lantern = Make<ThrownLantern>(l =>
        {
            l.projectile = l.gameObject.AddComponent<StraightProjectile>();
            l.projectile.velocity = new Vector3(0, 0, 3);
            l.gameObject.AddComponent<Rigidbody>().useGravity = false;
            l.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        });
        // The trigger box at z 2 must not turn the lantern; only the solid wall at z 6 (4 wide, 1
        // deep) does.
        Body<BoxCollider>(new Vector3(0, 0, 2), true);
        Body<BoxCollider>(new Vector3(0, 0, 6)).transform.localScale = new Vector3(4, 4, 1);

        Engine.Run(1);
        Assert.Equal(3, lantern.projectile.velocity.z, 3);
        // At 3 units/s it reaches the wall face near z 5.5 at about 1.67 s and comes back, ending
        // near z 2.5 at 2.5 s, inside the 2..4 range.
        Engine.Run(1.5f);
        Assert.Equal(new Vector3(0, 0, -3), lantern.projectile.velocity);
        Assert.InRange(lantern.transform.position.z, 2, 4);
    }

    [Fact]
    public void CHAR5_DamageAndPushOnTouch()
    {
        var player = Player();
        var pot = Body<Pot>(new Vector3(2, 1, 0));
        pot.rb = pot.gameObject.AddComponent<Rigidbody>();
        pot.rb.useGravity = false;
        pot.parts = new Rigidbody[0];
        pot.fx = new GameObject("Pot FX");
        pot.loot = Prefabs.Asset<LootTable>("Loot");
        pot.loot.loot = new LootTable.LootChance[0];
        var box = Body<SimpleImpactable>(new Vector3(0, 1, -3));
        box.rb = box.gameObject.AddComponent<Rigidbody>();
        box.rb.useGravity = false;
        // FindDamageable resolves the pot from its own GameObject.
        Assert.Same(pot, Damager.FindDamageable(pot.gameObject));

        // A disabled damager overlapping the pot for two frames must leave it whole.
        var off = Body<Damager>(new Vector3(1, 1, 0), true);
        off.enabled = false;
        off.transform.localScale = new Vector3(4, 1, 1);
        Engine.Step(2);
        Assert.True(pot != null);

        var damager = Body<Damager>(new Vector3(1, 1, 0), true);
        // With the player as source, the damager spans x -1..3 and overlaps the player too, yet
        // the player keeps all 6 HP.
        damager.source = player.gameObject;
        damager.transform.localScale = new Vector3(4, 1, 1);
        // The knockback trigger at z -2.5 overlaps the box at z -3 and pushes it further along -z.
        Body<Knockback>(new Vector3(0, 1, -2.5f), true);
        Engine.Step(2);
        Assert.True(pot == null);
        Assert.Equal(6, player.currentHP);
        Assert.True(box.rb.linearVelocity.z < -1);
    }

    [Fact]
    public void CHAR6_MoveGetKnockedBackBeBlocked()
    {
        var player = Player();
        // A half-stick right input is expected to settle to exactly 2 units/s along x, with the
        // body facing yaw 90°.
        InputAction.SetValue("Gameplay/Movement", new Vector2(0.5f, 0));
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(2, 0, 0), player.rb.linearVelocity);
        Assert.Equal(90, player.transform.eulerAngles.y, 1);

        // An impact of 6 forward briefly overrides the walk (z above 5) and fades within 0.5 s,
        // after which the walk speed returns.
        player.AddImpact(Vector3.forward, 6, false);
        Engine.Step(1);
        Assert.True(player.rb.linearVelocity.z > 5);
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(2, 0, 0), player.rb.linearVelocity);

        // Blocks are keyed: clearing "a" leaves "b" in force, and clearing a key never set is
        // harmless; movement resumes only when every key is cleared.
        player.SetBlock("a", true);
        player.SetBlock("b", true);
        player.SetBlock("a", false);
        player.SetBlock("unknown", false);
        Engine.Run(0.5f);
        Assert.True(player.GetBlock());
        Assert.Equal(Vector3.zero, player.rb.linearVelocity);
        player.SetBlock("b", false);
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(2, 0, 0), player.rb.linearVelocity);

        // A special action on the manager zeroes the movement input itself, not only the velocity.
        GameManager.instance.doingSpecialAction = true;
        Engine.Run(0.5f);
        Assert.Equal(Vector3.zero, player.movement);
    }

    [Fact]
    public void CHAR7_InteractWithThings()
    {
        var player = Player();
        var ui = GameManager.instance.ui;
        ui.buttonMap = Prefabs.Add<ButtonMap>(ui.transform, "Button Map", true);
        ui.buttonMap.actionBtn = Prefabs.Add<TextMeshProUGUI>(ui.buttonMap.transform, "Action", true);
        int talked = 0, opened = 0;
        // Both triggers are 3 units wide and cover the player at the origin; the near one (x 1)
        // wins over the far one (x -1.2).
        var near = Body<EventInteractionTrigger>(new Vector3(1, 1, 0), true);
        near.transform.localScale = Vector3.one * 3;
        near.promptLabel = "Talk";
        near.promptHeight = 1.5f;
        near.onInteract.AddListener(() => talked++);
        var far = Body<EventInteractionTrigger>(new Vector3(-1.2f, 1, 0), true);
        far.transform.localScale = Vector3.one * 3;
        far.promptLabel = "Open";
        far.onInteract.AddListener(() => opened++);

        Engine.Step(2);
        Assert.True(ui.interactPrompt.gameObject.activeSelf);
        Assert.Equal("Talk", ui.interactPrompt.label.text);
        // The prompt label and the button map's action text both take the chosen trigger's label.
        Assert.Equal("Talk", ui.buttonMap.actionBtn.text);
        InputAction.Press("Gameplay/Interact");
        Assert.Equal((1, 0), (talked, opened));

        // With near disabled, ChooseInteract falls back to far; once near is enabled again it is
        // chosen, and since its showPrompt is off the prompt hides.
        near.showPrompt = false;
        near.enabled = false;
        player.GetComponent<PlayerController>().ChooseInteract();
        Assert.Equal("Open", ui.interactPrompt.label.text);
        near.enabled = true;
        Engine.Step(1);
        Assert.False(ui.interactPrompt.gameObject.activeSelf);
    }

    [Fact]
    public void CHAR8_HitPointsAndHearts()
    {
        var player = Player();
        var hearts = GameManager.instance.ui.heartContainer;
        // Counts heart images (inactive ones included) that show the full sprite.
        int Full() => hearts.GetComponentsInChildren<Image>(true).Count(i => i.sprite == hearts.fullHeart);
        // Slash costs one heart (6 to 5); two restores give 6, so one of them is cut off at the
        // maximum.
        player.TakeHit(null, DamageType.Slash, false);
        Assert.Equal((5, 5), (player.currentHP, Full()));
        player.RestoreHearts(1);
        player.RestoreHearts(1);
        Assert.Equal((6, 6), (player.currentHP, Full()));

        // While hittable is false even an Instant hit is ignored; once it is true, an Instant hit
        // takes all 6, starts the death timeline and blocks the player.
        player.hittable = false;
        player.TakeHit(null, DamageType.Instant, false);
        Assert.Equal(6, player.currentHP);
        player.hittable = true;
        player.TakeHit(null, DamageType.Instant, false);
        Assert.Equal((0, 0), (player.currentHP, Full()));
        Assert.True(GameManager.instance.deathTimeline.gameObject.activeSelf);
        Assert.True(player.GetBlock());
    }

    [Fact]
    public void ACloneOrAnNpcNeverTouchesTheHearts()
    {
        var player = Player();
        // The clone comes from the same player prefab but is marked clone; the NPC comes from the
        // NPC prefab.
        var clone = Object.Instantiate(Prefabs.Player()).GetComponent<Chara>();
        clone.clone = true;
        var npc = Object.Instantiate(Prefabs.Npc()).GetComponent<Chara>();
        Engine.Step(1);
        clone.TakeHit(null, DamageType.Instant, false);
        npc.TakeHit(null, DamageType.Instant, false);
        // Neither death replaces playerInst, starts the death timeline or empties a heart.
        Assert.Same(player, GameManager.instance.playerInst);
        Assert.Equal((0, 0), (clone.currentHP, npc.currentHP));
        Assert.False(GameManager.instance.deathTimeline.gameObject.activeSelf);
        Assert.Equal(6, GameManager.instance.ui.heartContainer.GetComponentsInChildren<Image>(true).Count(i => i.sprite == GameManager.instance.ui.heartContainer.fullHeart));
    }

    [Fact]
    public void CHAR9_HeartPickup()
    {
        var player = Player();
        // The player starts 10 units away so the pickup has nothing to touch during the first two
        // frames.
        player.transform.position = new Vector3(10, 0, 0);
        player.gameObject.AddComponent<BoxCollider>().center = Vector3.up * 0.5f;
        // Two slashes drop the player to 4 HP, so the pickup must bring it back to 5.
        player.TakeHit(null, DamageType.Slash, false);
        player.TakeHit(null, DamageType.Slash, false);
        var root = new GameObject("Heart");
        var pickup = Body<HeartPickup>(Vector3.zero, true);
        pickup.transform.SetParent(root.transform);
        // The sound is a child of the pickup; the check below expects it detached and still
        // playing when the pickup's root is destroyed, then gone 1 s later.
        pickup.aud = Prefabs.Add<AudioSource>(pickup.transform, "Sound");
        pickup.aud.clip = new AudioClip();
        // A separate non-gravity body at the same spot must not collect the heart; only the player
        // does.
        Body<Rigidbody>(Vector3.zero).useGravity = false;
        Engine.Step(2);
        Assert.True(root != null);

        player.transform.position = Vector3.zero;
        Engine.Step(1);
        Assert.Equal(5, player.currentHP);
        Assert.True(root == null);
        Assert.True(pickup.aud.isPlaying && pickup.aud.transform.parent == null);
        Engine.Run(1);
        Assert.True(pickup.aud == null);
    }

    [Fact]
    public void CHAR10_DeathRewind()
    {
        var gm = Manager("CAB");
        // The respawned player is built from sharedData.playerCharacter, and $lastScene names the
        // scene, "level", whose default door places it.
        gm.sharedData.playerCharacter = Prefabs.Player();
        Engine.RegisterScene("level", () => Make<Door>(d => d.defaultDoor = true));
        gm.dialogueRunner.VariableStorage.SetValue("$lastScene", "level");
        var player = Object.Instantiate(gm.sharedData.playerCharacter).GetComponent<Chara>();
        Engine.Step(1);
        // The renderer data is a private field of DeathTimeline, read by reflection so the
        // full-screen pass material can be checked.
        var data = (UniversalRendererData)typeof(DeathTimeline).GetField("rendererData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gm.deathTimeline);
        var feature = (FullScreenPassRendererFeature)data.rendererFeatures[0];

        player.TakeHit(null, DamageType.Instant, false);
        Assert.False(gm.ui.hud.gameObject.activeSelf);
        // By 2.55 s the pass material's _Size has shrunk to 0.01; by 6.55 s a new player exists,
        // _Size is back to 1.5, the pass and timeline are off and the HUD returns.
        Engine.Run(2.55f);
        Assert.Equal(0.01f, feature.passMaterial.GetFloat("_Size"), 3);
        Engine.Run(4);
        Assert.True(gm.playerInst != null && gm.playerInst != player);
        Assert.Equal(1.5f, feature.passMaterial.GetFloat("_Size"), 3);
        Assert.False(feature.isActive || gm.deathTimeline.gameObject.activeSelf);
        Assert.True(gm.ui.hud.gameObject.activeSelf);
    }

    [Fact]
    public void CHAR11_DeathRagdoll()
    {
        var ragdoll = Make<DeathRagdoll>(r =>
        {
            // Three kinematic bones with disabled colliders, written into the ragdoll's private
            // fields by name.
            var bodies = Enumerable.Range(0, 3).Select(i => Prefabs.Add<Rigidbody>(r.transform, "Bone")).ToArray();
            var colliders = bodies.Select(b => (Collider)b.gameObject.AddComponent<BoxCollider>()).ToArray();
            foreach (var b in bodies) b.isKinematic = true;
            foreach (var c in colliders) c.enabled = false;
            Prefabs.Set(r, "rigidbodies", bodies);
            Prefabs.Set(r, "colliders", colliders);
        });
        // RagdollIn must turn every collider on and every bone dynamic.
        ragdoll.RagdollIn();
        Assert.All(ragdoll.GetComponentsInChildren<Collider>(), c => Assert.True(c.enabled));
        Assert.All(ragdoll.GetComponentsInChildren<Rigidbody>(), b => Assert.False(b.isKinematic));
    }

    [Fact]
    public void CHAR12_NpcFighter()
    {
        var player = Player();
        var prefab = Prefabs.Npc(null, C());
        // The NPC prefab's Rigidbody is swapped for a CharacterController and NavMeshAgent before
        // instantiation, so every copy moves by agent.
        Object.DestroyImmediate(prefab.GetComponent<Rigidbody>());
        prefab.gameObject.AddComponent<CharacterController>();
        prefab.gameObject.AddComponent<NavMeshAgent>();
        var ai = prefab.gameObject.AddComponent<AI>();
        // Equal min and max make the attack interval exactly 3 s.
        ai.minTimeBetweenAttacks = ai.maxTimeBetweenAttacks = 3;
        var npc = Object.Instantiate(prefab, new Vector3(5, 0, 0), Quaternion.identity).GetComponent<Chara>();
        npc.charaName = "C";
        // No target: its R letter is still used.
        var lone = Object.Instantiate(prefab).GetComponent<Chara>();
        (lone.charaName, lone.GetComponent<AI>().spotPlayerAtStart) = ("R", false);
        // The R slot reuses the C prefab so the lone NPC has a letter to use.
        lone.nameText.letterPrefabs['R' - 'A'] = lone.nameText.letterPrefabs['C' - 'A'];
        Engine.Step(2);
        var (c, r) = (npc.nameText.letters[0], lone.nameText.letters[0]);
        // The fighter's agent heads to the player's position.
        Assert.Equal(player.transform.position, npc.GetComponent<NavMeshAgent>().destination);

        // Before 3.5 s the agent stops to attack; by 8 s both the fighter and the lone NPC, which
        // has no target, have used up their first letters and grown new ones.
        Engine.Run(3.5f);
        Assert.True(npc.GetComponent<NavMeshAgent>().isStopped);
        Engine.Run(4.5f);
        Assert.True(c == null && npc.nameText.letters[0] != null);
        Assert.True(r == null && lone.nameText.letters[0] != null);
        float x = npc.transform.position.x;
        // An impact still moves the agent-driven NPC more than 0.05 along x within a frame.
        npc.AddImpact(Vector3.right, 6, false);
        Engine.Step(1);
        Assert.True(npc.transform.position.x > x + 0.05f);
    }

    [Fact]
    public void CHAR13_NpcWander()
    {
        Manager("CAB");
        var prefab = Prefabs.Npc();
        prefab.gameObject.AddComponent<NPCWander>();
        var npc = Object.Instantiate(prefab).GetComponent<Chara>();
        // After three frames the wanderer walks at input magnitude 0.5 and after 1 s is still
        // within 4 units of the origin.
        Engine.Step(3);
        Assert.Equal(0.5f, npc.movement.magnitude, 3);
        Engine.Run(1);
        Assert.True(npc.transform.position.magnitude <= 4);

        // A box 1.2 ahead at knee height stops it within two frames.
        var ahead = npc.transform.position + npc.movement.normalized * 1.2f + Vector3.up * 0.4f;
        Body<BoxCollider>(ahead);
        Engine.Step(2);
        Assert.Equal(Vector3.zero, npc.movement);

        // The global block keeps it still for the next 4 s.
        GameManager.instance.SetBlock(true);
        Engine.Run(4);
        Assert.Equal(Vector3.zero, npc.movement);
    }

    [Fact]
    public void CHAR14_Footsteps()
    {
        // A foot at y 0.5 over a ground whose top is at y 0 makes no step; lowered to 0.1 it plays
        // the clip chosen by the ground's tag and fires "Burst" on the left effect.
        AudioClip grass = new AudioClip(), stone = new AudioClip();
        var steps = Make<Footsteps>(f =>
        {
            f.gameObject.AddComponent<AudioSource>();
            f.feet = new[] { Prefabs.Child(f.transform, "Foot").transform };
            f.feet[0].localPosition = Vector3.up * 0.5f;
            f.clips.Add("Untagged", grass);
            f.clips.Add("Stone", stone);
            f.leftFootEffect = Prefabs.Add<VisualEffect>(f.transform, "Left");
            f.rightFootEffect = Prefabs.Add<VisualEffect>(f.transform, "Right");
            f.rightFootEffect.transform.localPosition = Vector3.up;
        });
        Body<BoxCollider>(new Vector3(0, -0.5f, 0)).tag = "Stone";
        // Two frames with the foot high give a baseline, so the sound and effect come only from
        // lowering it.
        Engine.Step(2);
        steps.feet[0].localPosition = Vector3.up * 0.1f;
        Engine.Step(3);
        var aud = steps.GetComponent<AudioSource>();
        Assert.Equal(new[] { stone }, aud.playedClips);
        Assert.Equal(new[] { "Burst" }, steps.leftFootEffect.sentEvents);
    }

    [Fact]
    public void CHAR15_WatchingEye()
    {
        var eye = Make<FollowEye>();
        Engine.Step(1);
        // The eye is made first, so it must find the player created after it; with the player at
        // (10,-1,0) it turns 40° and its up vector leans toward +x.
        var player = Player();
        player.transform.position = new Vector3(10, -1, 0);
        Engine.Step(1);
        Assert.Equal(40, Quaternion.Angle(Quaternion.identity, eye.transform.rotation), 1);
        Assert.True((eye.transform.rotation * Vector3.up).x > 0.6f);
    }

    [Fact]
    public void CHAR16_EffectFollowsThePlayer()
    {
        // The effect must match the player's position exactly one frame after the player moves.
        var effect = Make<FollowPlayerEffect>();
        Engine.Step(1);
        var player = Player();
        player.transform.position = new Vector3(3, 0, 1);
        Engine.Step(1);
        Assert.Equal(new Vector3(3, 0, 1), effect.transform.position);
    }

    [Fact]
    public void CHAR17_CameraKeptOffWalls()
    {
        var stopper = Make<CameraWallStopper>(s =>
        {
            s.width = 1;
            // A width of 1 keeps the camera 1 unit off a wall: a raw z or x of 4.5 near the walls
            // at 5 is corrected to 4.
            s.layerMask = ~0;
            s.confiner = s.gameObject.AddComponent<CinemachineConfiner>();
        });
        Body<BoxCollider>(new Vector3(0, 0, 5)).transform.localScale = new Vector3(20, 20, 0);
        Body<BoxCollider>(new Vector3(5, 0, 0)).transform.localScale = new Vector3(0, 20, 20);
        Vector3 Correct(Vector3 raw)
        {
            // The post-pipeline callback is called directly for the Body stage, and only
            // CorrectedPosition is read back.
            var state = new CameraState { RawPosition = raw };
            stopper.InvokePostPipelineStageCallback(null, CinemachineCore.Stage.Body, ref state, 0);
            return state.CorrectedPosition;
        }
        Assert.Equal(4, Correct(new Vector3(0, 0, 4.5f)).z, 3);
        Assert.Equal(4, Correct(new Vector3(4.5f, 0, 0)).x, 3);
    }
}
