/*
 * Tests for enemies, hazards, breakables and puzzle pieces. Each is built with Make as a scene
 * would hold it, then hit, pushed or met by a player or body while frames (Engine.Step) and
 * seconds (Engine.Run) go by. The helpers make bare prefab assets, count active objects by name,
 * build loot tables and a VFX manager, and place a player after Game() has set up the manager.
 * Spawned copies are found by their "(Clone)" names, so a count of zero shows they were destroyed.
 */
using System.Linq;
using LORMEZA;
using MoreMountains.Feedbacks;
using Steamworks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Enemies, hazards and breakables, each built as a scene holds it and hit or met as the game does.
public class FoeTests : EngineTest
{
    static GameObject Prefab(string name) => Engine.MakeAsset(new GameObject(name));
    /// <summary>
    /// FindObjectsByType skips inactive objects by default, so this counts only active ones.
    /// </summary>
    static int Count(string name) => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == name);
    static Material Mat(string name) => new Material { name = name };

    static void Near(Vector3 expected, Vector3 actual, float within = 1e-3f)
        => Assert.True(Vector3.Distance(expected, actual) < within, $"{expected} != {actual}");

    /// <summary>
    /// Poof and pierce effects are bare named objects, so the tests can count their clones.
    /// </summary>
    static VFXManager Vfx() => Make<VFXManager>(v => { v.poofPrefab = Prefab("Poof"); v.piercePrefab = Prefab("Pierce"); });

    static LootTable Loot(params (GameObject prefab, float chance)[] items)
    {
        var loot = Prefabs.Asset<LootTable>("Loot");
        loot.loot = items.Select(i => new LootTable.LootChance { prefab = i.prefab, chance = i.chance }).ToArray();
        return loot;
    }

    static Chara Player(Vector3 pos)
    {
        Game();
        var player = Object.Instantiate(Prefabs.Player(), pos, Quaternion.identity).GetComponent<Chara>();
        Engine.Step(1);
        return player;
    }

    [Fact]
    public void FOE24_LootDrops()
    {
        // A chance of 1 always spawns its item at the given point; a chance of 0 never does.
        Loot((Prefab("Coin"), 1), (Prefab("Gem"), 0)).SpawnLoot(new Vector3(1, 2, 3));
        Assert.Equal(new Vector3(1, 2, 3), GameObject.Find("Coin(Clone)").transform.position);
        Assert.Equal((1, 0), (Count("Coin(Clone)"), Count("Gem(Clone)")));
    }

    [Fact]
    public void FOE25_HitEffects()
    {
        Vfx();
        // The second manager takes over VFXManager.instance.
        var last = Vfx();
        Assert.Same(last, VFXManager.instance);
        last.PierceAt(Vector3.one, Vector3.right);
        last.MonsterPoofAt(Vector3.zero);
        // The pierce effect faces the given direction; it is gone by 0.35 s, while the poof lasts
        // until 2.05 s.
        Near(Vector3.right, GameObject.Find("Pierce(Clone)").transform.forward);
        Engine.Run(0.35f);
        Assert.Equal((0, 1), (Count("Pierce(Clone)"), Count("Poof(Clone)")));
        Engine.Run(1.7f);
        Assert.Equal(0, Count("Poof(Clone)"));
    }

    [Fact]
    public void FOE20_PushableObject()
    {
        var box = Make<SimpleImpactable>(s => { s.rb = s.gameObject.AddComponent<Rigidbody>(); s.rb.mass = 2; s.rb.useGravity = false; });
        // An impact of 4 on a mass of 2 gives velocity 2; with the third argument true the same
        // impact gives 4, so mass is then ignored.
        box.AddImpact(new Vector3(1, 0, 0), 4);
        Engine.Step(2);
        Assert.Equal(new Vector3(2, 0, 0), box.rb.linearVelocity);
        box.AddImpact(new Vector3(1, 0, 0), 4, true);
        Engine.Step(2);
        Assert.Equal(new Vector3(4, 0, 0), box.rb.linearVelocity);
    }

    static Pot MakePot(Vector3 pos) => Make<Pot>(p =>
    {
        p.transform.position = pos;
        p.rb = p.gameObject.AddComponent<Rigidbody>();
        p.rb.useGravity = false;
        // Two inactive parts sit 0.3 to each side, ready to be released when the pot breaks.
        p.parts = new[] { Vector3.left, Vector3.right }.Select(d =>
        {
            var part = Prefabs.Add<Rigidbody>(p.transform, "Part");
            part.useGravity = false;
            part.transform.localPosition = d * 0.3f;
            part.gameObject.SetActive(false);
            return part;
        }).ToArray();
        p.fx = Prefabs.Child(p.transform, "Fx");
        p.fx.SetActive(false);
        p.loot = Loot((Prefab("Coin"), 1));
    });

    [Fact]
    public void FOE18_BreakablePot()
    {
        var pot = MakePot(new Vector3(0, 1, 0));
        // Two blunt hits break the pot: both parts are set free and fly away from the pot's centre
        // at (0,1,0), the fx shows and one coin drops.
        pot.TakeHit(null, DamageType.Blunt, false);
        pot.TakeHit(null, DamageType.Blunt, false);
        Engine.Step(2);
        Assert.True(pot == null);
        var parts = Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None).Where(r => r.name == "Part").ToArray();
        Assert.Equal(2, parts.Length);
        Assert.All(parts, r => Assert.True(r.transform.parent == null && Vector3.Dot(r.linearVelocity, r.transform.position - Vector3.up) > 0));
        Assert.True(GameObject.Find("Fx").activeSelf);
        Assert.Equal(1, Count("Coin(Clone)"));

        var pushed = MakePot(new Vector3(5, 0, 0));
        // An impact of 2 with no gravity only slides the pot at 2 along z; it stays whole.
        pushed.AddImpact(Vector3.forward, 2, false);
        Engine.Step(2);
        Assert.True(pushed != null && pushed.rb.linearVelocity == new Vector3(0, 0, 2));
    }

    [Fact]
    public void FOE19_CuttableGrass()
    {
        var grass = Make<TallGrass>(g =>
        {
            g.rend = g.gameObject.AddComponent<MeshRenderer>();
            g.noSwayMat = Mat("No Sway");
            g.exploder = Prefabs.Add<MeshExploder>(g.transform, "Blades");
            g.loot = Loot((Prefab("Coin"), 1));
        });
        // A blunt hit only shows the blades; two slashes cut the grass, drop one coin, switch to
        // the no-sway material, hide the blades and leave 4 pieces.
        grass.TakeHit(null, DamageType.Blunt, false);
        Assert.True(grass.exploder.gameObject.activeSelf);
        grass.TakeHit(null, DamageType.Slash, false);
        grass.TakeHit(null, DamageType.Slash, false);
        Assert.Equal(1, Count("Coin(Clone)"));
        Assert.Same(grass.noSwayMat, grass.rend.sharedMaterial);
        Assert.False(grass.exploder.gameObject.activeSelf);
        Assert.Equal(4, Count("Blades piece"));
    }

    [Fact]
    public void FOE17_PracticeTargets()
    {
        Material normal = Mat("Normal"), pending = Mat("Pending"), complete = Mat("Complete");
        Target NewTarget() => Make<Target>(t =>
        {
            t.pendingTime = 1;
            t.targetRend = t.gameObject.AddComponent<MeshRenderer>();
            (t.normalMat, t.pendingMat, t.completeMat) = (normal, pending, complete);
        });
        Target a = NewTarget(), b = NewTarget();
        Make<TargetGroup>(g => g.targets = new[] { a, b });
        // One hit makes a target pending for pendingTime (1 s); an impact in between does not end
        // it, and at 1.05 s it is normal again.
        a.TakeHit(null, DamageType.Slash, false);
        Engine.Run(0.5f);
        a.AddImpact(Vector3.up, 1);
        Assert.Same(pending, a.targetRend.sharedMaterial);
        Engine.Run(0.55f);
        Assert.Same(normal, a.targetRend.sharedMaterial);

        // Both targets hit inside the same 1 s window make the group complete.
        a.TakeHit(null, DamageType.Slash, false);
        b.TakeHit(null, DamageType.Slash, false);
        Engine.Run(2);
        Assert.True(a.targetRend.sharedMaterial == complete && b.targetRend.sharedMaterial == complete);
    }

    [Fact]
    public void FOE21_LanternPuzzle()
    {
        Game();
        Lantern NewLantern() => Make<Lantern>(l => { l.rend = l.gameObject.AddComponent<MeshRenderer>(); (l.onMat, l.offMat) = (Mat("On"), Mat("Off")); });
        Lantern a = NewLantern(), b = NewLantern();
        var light = Make<Light>();
        Make<LanternGroupChecker>(c => { c.lanterns = new[] { a, b }; c.lights = new[] { light }; });
        // Hits a lantern, waits a frame and returns the light's intensity.
        float After(Lantern hit) { hit.TakeHit(null, DamageType.Blunt); Engine.Step(1); return light.intensity; }
        Engine.Step(1);
        Assert.Equal(1, light.intensity);
        // The light goes 1, 23, 45 as lanterns are lit, granting the achievement at 45; a second
        // hit turns b off again (23), and lighting it back after the achievement is cleared does
        // not grant it again.
        Assert.Equal(23, After(a));
        Assert.Equal(45, After(b));
        Assert.True(SteamUserStats.GetAchievement("LightEntrance", out bool got) && got);
        SteamUserStats.ClearAchievement("LightEntrance");
        Assert.Equal(23, After(b));
        Assert.Same(b.offMat, b.rend.sharedMaterial);
        Assert.Equal(45, After(b));
        SteamUserStats.GetAchievement("LightEntrance", out got);
        Assert.False(got);
    }

    static FalseWall Wall() => Make<FalseWall>(w =>
    {
        // The wall's broken state is kept under "$wall1" in the dialogue variables.
        w.switchVariable = "wall1";
        w.vfx = Prefabs.Child(w.transform, "Dust");
        w.vfx.SetActive(false);
    });

    [Fact]
    public void FOE22_BreakableFalseWall()
    {
        var gm = Game();
        var wall = Wall();
        Engine.Step(1);
        // One blunt hit destroys the wall, sets the variable and leaves the dust detached and
        // active until it is gone by 5 s.
        wall.TakeHit(null, DamageType.Blunt, false);
        Engine.Step(1);
        var dust = GameObject.Find("Dust");
        Assert.True(wall == null && dust.activeSelf && dust.transform.parent == null);
        Assert.True(gm.dialogueRunner.VariableStorage.TryGetValue("$wall1", out bool broken) && broken);
        Engine.Run(5);
        Assert.True(dust == null);

        // A new wall with the same variable removes itself in its first frame without raising
        // dust.
        var reloaded = Wall();
        Engine.Step(1);
        Assert.True(reloaded == null && GameObject.Find("Dust") == null);
    }

    [Fact]
    public void FOE23_FakeSurfaceHidesASecret()
    {
        var cam = Make<Camera>(c => c.tag = "MainCamera");
        var hidden = new GameObject("Secret");
        hidden.SetActive(false);
        // A unit quad whose UVs are all zero, so every UV read back must have been written by the
        // break.
        var quad = new Mesh { vertices = new[] { new Vector3(-1, -1), new Vector3(1, -1), new Vector3(-1, 1), new Vector3(1, 1) }, uv = new Vector2[4] };
        var surface = Make<HiddenSecret>(h =>
        {
            h.transform.position = new Vector3(1, 0, 5);
            h.gameObject.AddComponent<MeshFilter>().sharedMesh = quad;
            h.gameObject.AddComponent<MeshRenderer>();
            h.gameObject.AddComponent<MeshExploder>();
            h.renderTexture = new RenderTexture(64, 64, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            h.renderMat = Mat("Screen");
            h.hiddenObject = hidden;
        });
        // After a blunt hit each UV equals the viewport point of its vertex as seen by the main
        // camera; the surface takes the render material, the camera's target texture is back to
        // null, 4 pieces remain, and the surface hides as the secret appears.
        surface.TakeHit(null, DamageType.Blunt);
        var mesh = surface.GetComponent<MeshFilter>().sharedMesh;
        for (int i = 0; i < 4; i++)
            Assert.Equal((Vector2)cam.WorldToViewportPoint(surface.transform.TransformPoint(mesh.vertices[i])), mesh.uv[i]);
        Assert.Same(surface.renderMat, surface.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Null(cam.targetTexture);
        Assert.Equal(4, Count("HiddenSecret piece"));
        Assert.True(!surface.gameObject.activeSelf && hidden.activeSelf);
    }

    [Fact]
    public void FOE6_Turret()
    {
        var bullet = new GameObject("Bullet").AddComponent<StraightProjectile>();
        bullet.velocity = new Vector3(0, 0, 5);
        Engine.MakeAsset(bullet.gameObject);
        // The shot's +z velocity turned 90° about y becomes (5,0,0); three shots come out in the
        // first 1.1 s.
        var turret = Make<Turret>(t => { t.bullet = bullet; t.bulletSource = t.transform; t.immortal = true; });
        turret.transform.rotation = Quaternion.Euler(0, 90, 0);
        StraightProjectile[] Shots() => Object.FindObjectsByType<StraightProjectile>(FindObjectsSortMode.None);
        Engine.Run(1.1f);
        Assert.Equal(3, Shots().Length);
        Assert.All(Shots(), s => Assert.True(s.source == turret.gameObject && s.velocity == new Vector3(5, 0, 0)));
        // A restricted turret fires nothing; after Unrestrict, an immortal turret survives a slash
        // and fires again within 0.5 s.
        turret.Restrict();
        Engine.Run(1);
        Assert.Equal(3, Shots().Length);
        turret.Unrestrict();
        turret.TakeHit(null, DamageType.Slash, false);
        Engine.Run(0.5f);
        Assert.Equal(4, Shots().Length);
        // A disabled turret fires nothing; once immortal is off, a slash destroys it within a
        // frame.
        turret.enabled = false;
        Engine.Run(1);
        Assert.Equal(4, Shots().Length);
        turret.immortal = false;
        turret.TakeHit(null, DamageType.Slash, false);
        Engine.Step(1);
        Assert.True(turret == null);
    }

    // A moving body (no gravity) with a solid or trigger box.
    static T Body<T>(Vector3 pos, bool trigger = false) where T : Component => Make<T>(c =>
    {
        // When T is Rigidbody the component itself gets the no-gravity setting; otherwise one is
        // added.
        c.transform.position = pos;
        c.gameObject.AddComponent<BoxCollider>().isTrigger = trigger;
        (c as Rigidbody ?? c.gameObject.AddComponent<Rigidbody>()).useGravity = false;
    });

    [Fact]
    public void FOE16_Water()
    {
        // The player stands 20 units away, outside the 4×4 water box.
        var player = Player(new Vector3(20, 0, 0));
        var water = Make<Water>(w =>
        {
            w.effectPrefabs = Prefab("Splash");
            var box = w.gameObject.AddComponent<BoxCollider>();
            (box.isTrigger, box.size) = (true, new Vector3(4, 1, 4));
        });
        // A plain trigger body inside the water gets no splash.
        Body<Rigidbody>(new Vector3(1, 0, 0), true);
        var npc = Object.Instantiate(Prefabs.Npc(), new Vector3(-1, 0, 0), Quaternion.identity).GetComponent<Chara>();
        var chest = Body<ChestInteractionTrigger>(new Vector3(0, 0, 1));
        Engine.Step(2);
        // The NPC inside drowns to 0 HP while the distant player keeps 6; splashes appear where
        // the NPC (x -1) and chest (z 1) entered, and all are gone by 3 s.
        Assert.Equal(0, npc.currentHP);
        Assert.Equal(6, player.currentHP);
        Assert.True(SteamUserStats.GetAchievement("Splash", out bool got) && got);
        var splashes = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.name == "Splash(Clone)").Select(t => t.position);
        Assert.Equal(new[] { new Vector3(-1, 0, 0), new Vector3(0, 0, 1) }, splashes.OrderBy(p => p.x));
        Engine.Run(3);
        Assert.Equal(0, Count("Splash(Clone)"));
    }

    [Fact]
    public void FOE11_SpikeTrap()
    {
        var trap = Make<ProximitySpike>(p =>
        {
            p.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            p.spike = Prefabs.Child(p.transform, "Spike").transform;
            p.aud = p.gameObject.AddComponent<AudioSource>();
            p.aud.clip = new AudioClip();
            p.returnAfter = false;
        });
        // A trigger body does not spring the trap; a solid one does, playing the sound and raising
        // the spike to y 3.
        Body<Rigidbody>(Vector3.zero, true);
        Engine.Run(0.5f);
        Assert.False(trap.aud.isPlaying);
        var body = Body<Rigidbody>(Vector3.zero);
        Engine.Run(0.5f);
        Assert.True(trap.aud.isPlaying);
        Assert.Equal(3, trap.spike.position.y);
        // With returnAfter false the spike stays up after the body leaves; with it true, the spike
        // is part way down (1..2) at 0.5 s and at 0 by 1.1 s.
        body.transform.position = Vector3.right * 5;
        Engine.Run(1.5f);
        Assert.Equal(3, trap.spike.position.y);
        trap.returnAfter = true;
        body.transform.position = Vector3.zero;
        Engine.Step(2);
        body.transform.position = Vector3.right * 5;
        Engine.Run(0.5f);
        Assert.InRange(trap.spike.position.y, 1, 2);
        Engine.Run(0.6f);
        Assert.Equal(0, trap.spike.position.y);
    }

    [Fact]
    public void FOE12_ShyGhost()
    {
        var player = Player(new Vector3(10, 0, 0));
        var ghost = Make<ProximityGhost>(g => g.gameObject.AddComponent<BoxCollider>().isTrigger = true);
        var other = Body<Rigidbody>(new Vector3(10, 0, 10));
        // With the player 10 away the ghost rises from 0, part way at 1.5 s and at 1 by 3.05 s.
        Engine.Run(1.5f);
        Assert.InRange(ghost.transform.position.y, 0.1f, 0.9f);
        Engine.Run(1.55f);
        Assert.Equal(1, ghost.transform.position.y, 3);
        // A non-player body nearby does not make it hide; the player does, bringing it to 0 within
        // 0.25 s.
        other.transform.position = Vector3.zero;
        Engine.Run(0.5f);
        Assert.Equal(1, ghost.transform.position.y, 3);
        player.transform.position = Vector3.zero;
        Engine.Run(0.25f);
        Assert.Equal(0, ghost.transform.position.y, 3);
        // Coming back during a rise sends it down again; once the player stays away 3.1 s it is
        // fully up.
        player.transform.position = new Vector3(10, 0, 0);
        Engine.Run(1);
        player.transform.position = Vector3.zero; // back while it still rises
        Engine.Run(3);
        Assert.Equal(0, ghost.transform.position.y, 3);
        player.transform.position = new Vector3(10, 0, 0);
        Engine.Run(3.1f);
        Assert.Equal(1, ghost.transform.position.y, 3);
    }

    [Fact]
    public void FOE14_Pentapus()
    {
        var anim = Make<Animator>(a => a.gameObject.AddComponent<Pentapus>());
        string[] arms = Enumerable.Range(1, 5).Select(i => "arm" + i).ToArray();
        // After about 1 s the creature spins with exactly one of arm1..arm5 set; cleared by hand,
        // exactly one is set again a second later.
        Engine.Run(1.02f);
        Assert.True(anim.GetBool("spin"));
        Assert.Single(arms, anim.GetBool);
        foreach (var arm in arms) anim.SetBool(arm, false);
        Engine.Run(1);
        Assert.Single(arms, anim.GetBool);
        Engine.Run(2);
        // By 4.02 s it has turned 2080° in all, which is 280° modulo 360, and the spin has
        // stopped.
        Assert.Equal(2080 % 360, anim.transform.eulerAngles.y, 1);
        Assert.False(anim.GetBool("spin"));
    }

    [Fact]
    public void FOE15_ExplosionPush()
    {
        // open is in the clear at +x; covered sits behind a box at x -1; the Player-tagged body
        // sits behind a box at z 1.
        Rigidbody open = Body<Rigidbody>(new Vector3(2, 0, 0)), covered = Body<Rigidbody>(new Vector3(-2, 0, 0)), player = Body<Rigidbody>(new Vector3(0, 0, 2));
        player.tag = "Player";
        Make<BoxCollider>(b => b.transform.position = new Vector3(-1, 0, 0));
        Make<BoxCollider>(b => b.transform.position = new Vector3(0, 0, 1));
        var blast = Make<ExplosionForce>();
        Engine.Step(3);
        // open and the tagged body are both thrown faster than 100, while covered stays still, so
        // cover shields the untagged body but not the tagged one; the blast removes itself by 3 s.
        Assert.True(open.linearVelocity.x > 100 && player.linearVelocity.z > 100);
        Assert.Equal(Vector3.zero, covered.linearVelocity);
        Engine.Run(3);
        Assert.True(blast == null);
    }

    [Fact]
    public void FOE10_FallingStalactite()
    {
        var tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        var spike = Make<FallingSpike>(f =>
        {
            f.transform.position = new Vector3(0, 6, 0);
            f.rb = f.gameObject.AddComponent<Rigidbody>();
            f.decal = Prefabs.Add<UnityEngine.Rendering.Universal.DecalProjector>(f.transform, "Shadow");
            // Only z is set, so any growth in x comes from the spike.
            f.decal.size = new Vector3(0, 0, 4);
            f.hitBox = f.gameObject.AddComponent<BoxCollider>();
            f.lightSource = Prefabs.Child(f.transform, "Light");
            f.rend = new Renderer[] { f.gameObject.AddComponent<MeshRenderer>() };
            f.rend[0].material = new Material { mainTexture = tex };
            f.dissolveMat = Mat("Dissolve");
        });
        Engine.Step(1);
        // Steps until the hit box turns off: the shadow has grown by then and the spike rests at y
        // 1.
        float first = spike.decal.size.x;
        while (spike.hitBox.enabled) Engine.Step(1);
        Assert.True(first < spike.decal.size.x);
        Assert.Equal(1, spike.transform.position.y);
        // Kinematic from here so the physics step holds the spike in place while it fades.
        spike.rb.isKinematic = true;
        // After 3.1 s the light is off and the renderer uses a dissolve copy that keeps the old
        // texture; _BurnThreshold runs within 0..1 and the spike is gone by 4.2 s.
        Engine.Run(3.1f);
        var mat = spike.rend[0].sharedMaterial;
        Assert.False(spike.lightSource.activeSelf);
        Assert.True(mat.name.StartsWith("Dissolve") && mat.mainTexture == tex);
        Engine.Run(0.5f);
        Assert.InRange(mat.GetFloat("_BurnThreshold"), 0, 1);
        Engine.Run(0.6f);
        Assert.True(spike == null);
    }

    [Fact]
    public void FOE13_StalactiteGunCycle()
    {
        var gun = Make<StalactiteGun>(g =>
        {
            g.gun = Prefabs.Child(g.transform, "Gun").transform;
            g.horizontalPivot = Prefabs.Child(g.gun, "Pivot").transform;
            g.stopper = Prefabs.Child(g.transform, "Stopper").transform;
            (g.reloadPos, g.stopperOpen) = (Vector3.down, new Vector3(0, 0, 90));
            (g.minShotPos, g.maxShotPos) = (new Vector3(-9, -3, -3), new Vector3(-5, 3, 3));
            g.spikes = Enumerable.Range(0, 3).Select(i => Prefabs.Child(g.transform, "Spike" + i).transform).ToList();
            for (int i = 0; i < 3; i++) g.spikes[i].position = Vector3.right * i;
            // Three spikes at x 0, 1 and 2, with a load count of 2.
            g.loadCount = 2;
        });
        var spikes = gun.spikes.ToArray();
        // By 0.76 s the pivot has reached the reload point and the stopper is open.
        Engine.Run(0.76f);
        Assert.True(Vector3.Distance(gun.horizontalPivot.localPosition, Vector3.down) < 0.05f);
        Assert.Equal(Quaternion.Euler(0, 0, 90), gun.stopper.rotation);
        Engine.Run(0.84f);
        // By 1.6 s the spikes have moved up one place each (x 1, 2, 0), the spike that came back
        // to x 0 is hidden, and the stopper is shut.
        Assert.Equal(new[] { 1f, 2f, 0f }, spikes.Select(s => s.position.x));
        Assert.False(spikes[2].gameObject.activeSelf);
        Assert.Equal(Quaternion.identity, gun.stopper.rotation);
        // The gun holds still at rest while the spikes rise, then after each of the 5 aims.
        int holds = 0;
        // Counts the runs of frames in which the gun's rotation does not change, not each frame of
        // a run.
        for (bool held = false; Time.time < 5.35f;)
        {
            var last = gun.gun.localRotation;
            Engine.Step(1);
            holds += last.Equals(gun.gun.localRotation) && !held ? 1 : 0;
            held = last.Equals(gun.gun.localRotation);
        }
        Assert.Equal(1 + 5, holds);
        Engine.Run(0.1f);
        // Just after the cycle the gun is back within 5° of rest.
        Assert.True(Quaternion.Angle(gun.gun.localRotation, Quaternion.identity) < 5);
    }

    /// <summary>
    /// An AI state whose action event calls action.
    /// </summary>
    static AIState State(bool repeatable, UnityEngine.Events.UnityAction action)
    {
        var state = new AIState { repeatable = repeatable, action = new UnityEngine.Events.UnityEvent() };
        state.action.AddListener(action);
        return state;
    }

    [Fact]
    public void FOE4_RandomActionEnemy()
    {
        var tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        string done = "";
        int deaths = 0;
        var enemy = Make<EnemyAI>(e =>
        {
            e.hp = 2;
            e.states.Add(State(false, () => done += "A"));
            e.states.Add(State(true, () => done += "B"));
            e.flashingRenderers = new Renderer[] { e.gameObject.AddComponent<MeshRenderer>() };
            e.flashingRenderers[0].material = new Material { name = "Skin", mainTexture = tex };
            (e.damageMat, e.deathMat) = (Mat("Flash"), Mat("Burn"));
            e.onDeath.AddListener(() => deaths++);
        });
        var rend = enemy.flashingRenderers[0];
        Engine.Step(1);
        // Over 40 random picks the non-repeatable state comes up at least once and never twice in
        // a row.
        for (int i = 0; i < 40; i++) enemy.NextAction();
        Assert.Contains("A", done);
        Assert.DoesNotContain("AA", done);

        // A hit passed true as its last argument shows no flash and, with hp 2 and death on the
        // third call, does not count.
        enemy.TakeHit(null, DamageType.Slash, true);
        Assert.StartsWith("Skin", rend.sharedMaterial.name);
        // A counted hit flashes the damage material for under 0.25 s; the next kills, firing
        // onDeath once.
        enemy.TakeHit(null, DamageType.Slash, false);
        Assert.Same(enemy.damageMat, rend.sharedMaterial);
        Engine.Run(0.25f);
        Assert.StartsWith("Skin", rend.sharedMaterial.name);
        enemy.TakeHit(null, DamageType.Slash, false);
        Assert.Equal(1, deaths);
        Engine.Run(0.25f);
        // The death material is a copy that keeps the skin texture; _BurnThreshold falls from near
        // 1 to about 0.5 by 0.75 s, and the enemy is gone by 1.35 s.
        Assert.True(rend.sharedMaterial.name.StartsWith("Burn") && rend.sharedMaterial.mainTexture == tex);
        Assert.InRange(rend.sharedMaterial.GetFloat("_BurnThreshold"), 0.9f, 1);
        Engine.Run(0.5f);
        Assert.InRange(rend.sharedMaterial.GetFloat("_BurnThreshold"), 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.True(enemy == null);
    }

    [Fact]
    public void FOE5_SpinningTopTurret()
    {
        var bullet = new GameObject("Bullet").AddComponent<StraightProjectile>();
        bullet.velocity = new Vector3(0, 0, 5);
        Engine.MakeAsset(bullet.gameObject);
        var turret = Make<TopTurret>(t =>
        {
            t.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            t.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            (t.bullet, t.turnSpeed) = (bullet, 0);
            t.cannons = new[] { Prefabs.Child(t.transform, "Cannon").transform, Prefabs.Child(t.transform, "Cannon").transform };
            t.states.Add(State(true, t.Move));
        });
        // A thin mesh wall at z -1 and a solid box at z -3 (face at z -2.5).
        Make<MeshCollider>(m => m.transform.SetPositionAndRotation(new Vector3(0, 0, -1), Quaternion.identity)).transform.localScale = new Vector3(10, 1, 0.2f);
        Make<BoxCollider>(b => (b.transform.position, b.size) = (new Vector3(0, 0, -3), new Vector3(10, 2, 1)));
        int Shots() => Object.FindObjectsByType<StraightProjectile>(FindObjectsSortMode.None).Length;
        float minZ = 0;
        // Tracks the lowest z the top reaches before 4.1 s: it passes the mesh wall, turns back
        // between z -2.3 and -1.9 and ends more than 1 above that, having fired 10 shots.
        while (Time.time < 4.1f)
        {
            Engine.Step(1);
            minZ = System.Math.Min(minZ, turret.transform.position.z);
        }
        Assert.Equal(10, Shots());
        Assert.InRange(minZ, -2.3f, -1.9f);
        Assert.True(turret.transform.position.z > minZ + 1);
        Assert.NotEqual(0, turret.transform.eulerAngles.y);

        // Out of control it fires no more and its maxSpeed becomes 30.
        turret.OutOfControl();
        Engine.Run(4);
        Assert.Equal((10, 30f), (Shots(), turret.maxSpeed));
    }

    /// <summary>
    /// Places walls at the given points, then a kinematic cube at the origin.
    /// </summary>
    static DeathCube Cube(params Vector3[] walls)
    {
        foreach (var wall in walls) Make<BoxCollider>(b => b.transform.position = wall);
        return Make<DeathCube>(c => (c.rb = c.gameObject.AddComponent<Rigidbody>()).isKinematic = true);
    }

    [Fact]
    public void FOE9_RollingDeathCube()
    {
        // With walls ahead, right and behind, the only open side is -x: the cube rolls one unit
        // there, turning 90°, within 0.3 s.
        var cube = Cube(Vector3.forward, Vector3.right, Vector3.back);
        Engine.Run(0.3f);
        Assert.Equal(new Vector3(-1, 0, 0), cube.transform.position);
        Assert.Equal(90, Quaternion.Angle(Quaternion.identity, cube.transform.rotation), 1);
        Engine.Run(0.8f);
        // It rests through the next 0.8 s, then rolls one more unit to a whole-number grid point.
        Assert.Equal(new Vector3(-1, 0, 0), cube.transform.position);
        Engine.Run(0.3f);
        var p = cube.transform.position;
        Assert.True(Vector3.Distance(p, new Vector3(-1, 0, 0)) == 1 && p == new Vector3(System.MathF.Round(p.x), 0, System.MathF.Round(p.z)));

        // An NPC 5 units along -x draws the cube: it covers 2 units in 0.25 s, and by 0.55 s it
        // has hit the NPC (6 to 5 HP) 3.6..3.9 units along.
        var npc = Object.Instantiate(Prefabs.Npc(), p + new Vector3(-5, 0, 0), Quaternion.identity).GetComponent<Chara>();
        Engine.Step(3);
        var start = cube.transform.position;
        Engine.Run(0.25f);
        Assert.Equal(2, Vector3.Distance(start, cube.transform.position), 1);
        Engine.Run(0.3f);
        Assert.Equal(5, npc.currentHP);
        Assert.InRange(p.x - cube.transform.position.x, 3.6f, 3.9f);
    }

    [Fact]
    public void ABoxedInCubeStays()
    {
        // Walled on all four sides, the cube never leaves the origin.
        var cube = Cube(Vector3.forward, Vector3.right, Vector3.back, Vector3.left);
        Engine.Run(3);
        Assert.Equal(Vector3.zero, cube.transform.position);
    }

    [Fact]
    public void FOE1_BirdEnemy()
    {
        // The player starts 20 away, outside the bird's 3-unit sight.
        var player = Player(new Vector3(20, 0, 0));
        Vfx();
        int kills = 0;
        var kill = Make<MultiEventTrigger>(m => m.onFulfilled.AddListener(() => kills++));
        var bird = Make<ABird>(b =>
        {
            // Facing yaw 90 with wanderTurn 0, it flies straight along +x at speed 1 until the
            // wall at x 3 sends it back along -x.
            b.transform.SetPositionAndRotation(Vector3.up, Quaternion.Euler(0, 90, 0));
            b.gameObject.AddComponent<Rigidbody>().useGravity = false;
            b.gameObject.AddComponent<Animator>();
            b.projectile = b.gameObject.AddComponent<StraightProjectile>();
            b.gameObject.AddComponent<SphereCollider>();
            var sight = Prefabs.Add<SphereCollider>(b.transform, "Sight");
            (sight.radius, sight.isTrigger) = (3, true);
            b.rend = b.gameObject.AddComponent<SkinnedMeshRenderer>();
            b.rend.material = Mat("Feathers");
            (b.damageMat, b.wanderTurn, b.killTriggerEvent) = (Mat("Flash"), 0, kill);
        });
        Make<BoxCollider>(w => (w.transform.position, w.size) = (new Vector3(3, 1, 0), new Vector3(1, 4, 10)));
        Engine.Run(0.5f);
        Near(new Vector3(1, 0, 0), bird.projectile.velocity);
        Engine.Run(2);
        Near(new Vector3(-1, 0, 0), bird.projectile.velocity);
        // The player placed 2 units off inside the sight makes it charge at speed 4; Restrict
        // stops it within two frames.
        player.transform.position = bird.transform.position + new Vector3(0, -1, 2);
        Engine.Run(0.2f);
        Assert.Equal(4, bird.projectile.velocity.magnitude, 3);
        bird.Restrict();
        Engine.Step(2);
        Near(Vector3.zero, bird.projectile.velocity);

        // The hit passed true shows no flash; the next flashes, and the third, after 0.35 s, sets
        // "die" and fires the kill trigger once.
        bird.TakeHit(null, DamageType.Slash, true);
        bird.TakeHit(null, DamageType.Slash, false);
        Assert.Same(bird.damageMat, bird.rend.sharedMaterial);
        Engine.Run(0.35f);
        bird.TakeHit(null, DamageType.Slash, false);
        Assert.True(bird.GetComponent<Animator>().GetBool("die"));
        Assert.Equal(1, kills);
        Engine.Run(0.5f);
        // It shrinks to about half size by 0.5 s and is replaced by a poof by 1.1 s.
        Assert.InRange(bird.transform.localScale.x, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.True(bird == null && GameObject.Find("Poof(Clone)") != null);
    }

    /// <summary>
    /// A no-gravity doomba with a 3-unit sight trigger, hidden damager, feedback player and 10-unit
    /// patrol box; fill adjusts it before its first frame.
    /// </summary>
    static Doomba MakeDoomba(System.Action<Doomba> fill = null) => Make<Doomba>(d =>
    {
        (d.rb = d.gameObject.AddComponent<Rigidbody>()).useGravity = false;
        d.gameObject.AddComponent<Animator>();
        var sight = Prefabs.Add<SphereCollider>(d.transform, "Sight");
        (sight.radius, sight.isTrigger) = (3, true);
        d.footCollider = d.gameObject.AddComponent<BoxCollider>();
        d.damager = Prefabs.Child(d.transform, "Damager");
        d.damager.SetActive(false);
        d.feedbacks = d.gameObject.AddComponent<MMF_Player>();
        d.rend = d.gameObject.AddComponent<SkinnedMeshRenderer>();
        (d.rend.material, d.damageMat) = (Mat("Skin"), Mat("Flash"));
        d.patrolBounds = Make<BoxCollider>(b => (b.isTrigger, b.size) = (true, Vector3.one * 10));
        fill?.Invoke(d);
    });

    [Fact]
    public void FOE2_DoombaPatrolsChasesSlams()
    {
        // The player at x 1.5 is inside the sight; canAttack false keeps it patrolling at speed
        // 0.5 until setViolence.
        var player = Player(new Vector3(1.5f, 0, 0));
        var doomba = MakeDoomba(d => d.canAttack = false);
        var anim = doomba.GetComponent<Animator>();
        Engine.Run(0.3f);
        Assert.Equal(0.5f, anim.GetFloat("speed"));
        doomba.setViolence(true, false);
        Engine.Step(2);
        Assert.Equal(1, anim.GetFloat("speed"));
        // After about 2 s of chasing at speed 1 it starts a slam: gravity and foot collider off.
        Engine.Run(2.1f);
        Assert.True(anim.GetBool("attack") && !doomba.rb.useGravity && !doomba.footCollider.enabled);
        Engine.Run(0.5f);
        // From GotBig, gravity and the damager come on between 0.2 and 0.4 s; a hit then plays the
        // feedback once and hides the damager, and the attack ends by 1.1 s.
        doomba.GotBig(0);
        Engine.Run(0.2f);
        Assert.False(doomba.rb.useGravity || doomba.damager.activeSelf);
        Engine.Run(0.2f);
        Assert.True(doomba.rb.useGravity && doomba.damager.activeSelf);
        doomba.OnHitSomething();
        Engine.Step(2);
        Assert.Equal(1, doomba.feedbacks.playCount);
        Assert.False(doomba.damager.activeSelf);
        Engine.Run(1.1f);
        Assert.True(!anim.GetBool("attack") && doomba.footCollider.enabled);
    }

    [Fact]
    public void FOE3_DoombaIsDefeated()
    {
        var player = Player(new Vector3(20, 0, 0));
        Vfx();
        int kills = 0;
        var kill = Make<MultiEventTrigger>(m => m.onFulfilled.AddListener(() => kills++));
        var doomba = MakeDoomba(d => (d.loot, d.killTriggerEvent) = (Loot((Prefab("Coin"), 1)), kill));
        Engine.Step(1);
        // A hit from the player flashes for under 0.35 s and sets it chasing (speed 1); a second
        // kills it, firing the trigger once.
        doomba.TakeHit(player, DamageType.Slash, false);
        Assert.Same(doomba.damageMat, doomba.rend.sharedMaterial);
        Engine.Run(0.35f);
        Assert.Equal(1, doomba.GetComponent<Animator>().GetFloat("speed"));
        Assert.NotSame(doomba.damageMat, doomba.rend.sharedMaterial);
        doomba.TakeHit(null, DamageType.Slash, false);
        Assert.True(doomba.GetComponent<Animator>().GetBool("die"));
        Assert.Equal(1, kills);
        // The coin drops with the poof, between 0.9 and 1.1 s after death.
        Engine.Run(0.9f);
        Assert.Equal(0, Count("Coin(Clone)"));
        Engine.Run(0.2f);
        Assert.True(doomba == null && GameObject.Find("Poof(Clone)") != null);
        Assert.Equal(1, Count("Coin(Clone)"));
    }

    [Fact]
    public void ADoombaIsPushedUpAndDiesWithoutLoot()
    {
        Vfx();
        var doomba = MakeDoomba();
        Engine.Step(1);
        // An impact straight down is turned into an upward velocity of 2.
        doomba.AddImpact(Vector3.down, 1, false);
        Engine.Step(2);
        Assert.Equal(2, doomba.rb.linearVelocity.y, 3);
        // With no loot table set, an Instant death still removes it by 1.1 s.
        doomba.TakeHit(null, DamageType.Instant, false);
        Engine.Run(1.1f);
        Assert.True(doomba == null);
    }

    // The host's part: a solid wall stops a body that runs into it.
    class SolidWall : MonoBehaviour
    {
        /// <summary>
        /// A body is stopped on first contact and every contact frame after, zeroing its velocity.
        /// </summary>
        void OnCollisionEnter(Collision c) => OnCollisionStay(c);
        void OnCollisionStay(Collision c) => c.collider.attachedRigidbody.linearVelocity = Vector3.zero;
    }

    static Lanternman Boss(System.Action<Lanternman> fill = null)
    {
        // The boss starts 5 units up, on an NPC body.
        var chara = Object.Instantiate(Prefabs.Npc(), new Vector3(0, 5, 0), Quaternion.identity).GetComponent<Chara>();
        var boss = chara.gameObject.AddComponent<Lanternman>();
        (boss.chara, boss.anim, boss.feedbacks) = (chara, chara.GetComponent<Animator>(), chara.gameObject.AddComponent<MMF_Player>());
        // Each held lantern gets its own Holder child, placed 1.5 to either side at height 2.
        Rigidbody Held(float x)
        {
            var rb = Prefabs.Add<Rigidbody>(Prefabs.Child(chara.transform, "Holder").transform, "Lantern");
            (rb.useGravity, rb.transform.localPosition) = (false, new Vector3(x, 2, 0));
            return rb;
        }
        // Thrown lanterns start inactive; one becoming active marks a throw.
        StraightProjectile Thrown() { var p = Prefabs.Add<StraightProjectile>(null, "Thrown"); p.gameObject.SetActive(false); return p; }
        (boss.lantern1, boss.lantern2, boss.thrownLantern1, boss.thrownLantern2) = (Held(-1.5f), Held(1.5f), Thrown(), Thrown());
        boss.lantern1Collider = boss.lantern1.gameObject.AddComponent<SphereCollider>();
        boss.lantern2Collider = boss.lantern2.gameObject.AddComponent<SphereCollider>();
        boss.dashCollider = Prefabs.Add<BoxCollider>(chara.transform, "Dash");
        boss.dashCollider.gameObject.SetActive(false);
        (boss.slamSfx = chara.gameObject.AddComponent<AudioSource>()).clip = new AudioClip();
        (boss.idleMultiplier, boss.startIdleTime, boss.timeBetweenLanterns) = (new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)), 0.5f, 2);
        (boss.fallingLanternPrefab, boss.fallingEnemy, boss.fallingEnemyChance, boss.fallingLanternCount) = (Prefab("Falling Lantern"), Prefab("Falling Enemy"), 0, 3);
        (boss.fallingLanternSpawnMin, boss.fallingLanternSpawnMax) = (new Vector3(-8, 6, -8), new Vector3(-5, 6, -5));
        // One gate with one hidden gate enemy.
        boss.gate1 = Prefabs.Child(null, "Gate").transform;
        boss.gate1Enemies = new[] { Prefabs.Child(null, "Gate Enemy") };
        boss.gate1Enemies[0].SetActive(false);
        fill?.Invoke(boss);
        return boss;
    }

    [Fact]
    public void FOE7_LanternmanBossFight()
    {
        Player(new Vector3(20, 0, 0));
        Make<SolidWall>(w => (w.gameObject.AddComponent<BoxCollider>().size, w.transform.position) = (new Vector3(1, 9, 9), new Vector3(4, 1, 0)));
        var boss = Boss();
        // By 1.05 s the boss has landed at y 1 and begun a side ground slam, lantern1 moving away
        // from its body.
        Engine.Run(1.05f);
        Assert.Equal(1, boss.transform.position.y, 3);
        Assert.True(boss.anim.GetBool("sideGroundSlam"));
        Assert.True(Vector3.Dot(boss.lantern1.linearVelocity, boss.lantern1.position - boss.transform.position) > 0);
        // The slam event plays the boss feedback, the manager's shaker and the slam sound once
        // each.
        boss.AnimEvent("slamLanterns");
        Assert.True(boss.feedbacks.playCount == 1 && GameManager.instance.shaker.playCount == 1 && boss.slamSfx.isPlaying);
        Engine.Run(1);
        // A second later three falling lanterns sit at y 6 inside the x/z bounds -8..-5.
        var fallen = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.name == "Falling Lantern(Clone)").ToArray();
        Assert.Equal(3, fallen.Length);
        Assert.All(fallen, t => Assert.True(t.position.y == 6 && t.position.x >= -8 && t.position.x <= -5 && t.position.z >= -8 && t.position.z <= -5));

        string attacks = "";
        // Records the start of each dash (movement begins) and each throw (thrown lantern shows);
        // by 14 s at least three attacks, never the same one twice running.
        for (bool dashing = false, throwing = false; Time.time < 14;)
        {
            Engine.Step(1);
            if (!dashing && boss.chara.movement != Vector3.zero) attacks += "D";
            if (!throwing && boss.thrownLantern1.gameObject.activeSelf) attacks += "T";
            (dashing, throwing) = (boss.chara.movement != Vector3.zero, boss.thrownLantern1.gameObject.activeSelf);
        }
        Assert.True(attacks.Length >= 3 && !attacks.Contains("DD") && !attacks.Contains("TT"), attacks);
    }

    [Fact]
    public void ARestrictedBossSkipsItsAttacks()
    {
        Player(new Vector3(20, 0, 0));
        var boss = Boss();
        // While restricted for 6 s it neither throws nor dashes.
        boss.chara.Restrict();
        Engine.Run(6);
        Assert.False(boss.anim.GetBool("throw") || boss.dashCollider.gameObject.activeSelf);
    }

    [Fact]
    public void FOE8_LanternmanGateAndDefeat()
    {
        Player(new Vector3(20, 0, 0));
        int defeats = 0;
        // Chance 1 makes every falling spawn an enemy.
        var boss = Boss(b => (b.fallingEnemyChance, b.timeBetweenLanterns, b.fallingLanternCount) = (1, 0.5f, 1));
        boss.onDefeat.AddListener(() => defeats++);
        var enemy = boss.gate1Enemies[0];
        Engine.Run(0.6f);
        // The first hit event keeps the gate at y 0 and the gate enemy hidden, and spawns one
        // falling enemy.
        boss.chara.onHit.Invoke();
        Assert.True(boss.gate1.position.y == 0 && !enemy.activeSelf);
        Assert.Equal(1, Count("Falling Enemy(Clone)"));
        // A real hit lowers the gate to -2.9 within 0.25 s and shows the gate enemy.
        boss.chara.TakeHit(null, DamageType.Slash, false);
        Engine.Run(0.25f);
        Assert.True(boss.gate1.position.y == -2.9f && enemy.activeSelf);
        // Further hits bring the boss to 1 HP; the gate enemy and falling enemies are removed
        // then, and onDefeat fires once within 1 s.
        for (int i = 0; i < 4; i++) boss.chara.TakeHit(null, DamageType.Slash, false);
        Engine.Step(1);
        boss.chara.TakeHit(null, DamageType.Slash, false);
        Assert.Equal(1, boss.chara.currentHP);
        Assert.True(enemy == null && Count("Falling Enemy(Clone)") == 0);
        Engine.Run(1);
        Assert.Equal(1, defeats);
    }
}
