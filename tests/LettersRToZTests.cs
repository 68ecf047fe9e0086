/*
 * Tests for letters R to Z, plus a test where a held letter coexists with several others. Local
 * helpers build the letter prefabs, breakable pots, loose rigidbodies and projectiles. The tests
 * drive them through the same pattern of press, step or run, assert. Every letter made through the
 * local `Prefab` starts 0.8 ahead at height 1 and moves into place over 0.2 s, and many expected
 * positions are worked out from that start.
 */
using System;
using System.Linq;
using LORMEZA;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

// Letters R to Z, each used from a player's name through its quick action.
public class LettersRToZTests : LetterTest
{
    /// <summary>
    /// Spawns an NPC character at the given position with no rotation.
    /// </summary>
    static Chara Npc(Vector3 pos) => Object.Instantiate(Prefabs.Npc(), pos, Quaternion.identity).GetComponent<Chara>();
    static Transform Child(Component c, string name) => Prefabs.Child(c.transform, name).transform;
    /// <summary>
    /// Each call makes its own counter that a listener increments; the returned function reads the
    /// current count.
    /// </summary>
    static Func<int> Counter(UnityEvent e) { int n = 0; e.AddListener(() => n++); return () => n; }

    // A letter prefab held 1 ahead at chest height.
    static new T Prefab<T>(Action<T> fill) where T : Letter => LetterTest.Prefab<T>(l =>
    {
        // Reflection sets public fields by exact name. A letter type without a `lerpPos` or
        // `lerpToTime` field makes `GetField` return null and `SetValue` throw.
        typeof(T).GetField("lerpPos").SetValue(l, new Vector3(0, 1, 0.8f));
        typeof(T).GetField("lerpToTime").SetValue(l, 0.2f);
        // `fill` runs after the defaults, so a letter can override them, as T and X do with a
        // `lerpToTime` of 0.1.
        fill(l);
    });

    // A pot that breaks on any hit; its collider (C) sits on a child when onChild.
    static Pot Pot<C>(Vector3 pos, bool trigger = false, bool onChild = false) where C : Collider => Make<Pot>(p =>
    {
        p.transform.position = pos;
        (p.parts, p.loot) = (new Rigidbody[0], Prefabs.Asset<LootTable>("Loot"));
        p.loot.loot = new LootTable.LootChance[0];
        p.fx = Prefabs.Child(p.transform, "Fx");
        p.fx.SetActive(false);
        p.rb = p.gameObject.AddComponent<Rigidbody>();
        p.rb.useGravity = false;
        // The child shard is created after `Fx`, so it is child index 1, which `CHARW_SplitShot`
        // depends on.
        var holder = onChild ? Prefabs.Child(p.transform, "Shard") : p.gameObject;
        holder.transform.localScale = Vector3.one * 0.3f;
        Box(holder.AddComponent<C>(), 1, trigger);
    });


    static LetterR R() => Prefab<LetterR>(r =>
    {
        r.raycastMask = LayerMask.GetMask("Default");
        r.gunpoint = Child(r, "Gunpoint");
        (r.leftHandEffector, r.rightHandEffector) = (Child(r, "Left"), Child(r, "Right"));
        r.lr = r.gameObject.AddComponent<LineRenderer>();
        r.feedbacks = Prefabs.Add<MMF_Player>(r.transform, "Shot");
    });

    [Fact]
    public void CHARR_BeamGun()
    {
        // The pierce effect is an asset, so the clone found by name can only come from a shot.
        Make<VFXManager>(v => v.piercePrefab = Engine.MakeAsset(new GameObject("Pierce")));
        var chara = Player("R", R());
        // Turned 90°, the character faces +x, toward the NPC at x 5.
        chara.transform.rotation = Quaternion.Euler(0, 90, 0);
        var target = Npc(new Vector3(5, 0, 0));
        // A trigger box on the Water layer lies in the beam's path. The ray mask covers only
        // Default, so the box blocks nothing.
        Body<BoxCollider>(new Vector3(2.5f, 1, 0), 1, true).gameObject.layer = LayerMask.NameToLayer("Water");
        var anim = chara.GetComponent<Animator>();
        var r = (LetterR)chara.nameText.letters[0];

        Press(1);
        Engine.Run(0.25f);
        Assert.True(anim.GetBool("handsTogether") && anim.GetIKPositionWeight(AvatarIKGoal.LeftHand) == 1);
        Assert.Equal(5, target.currentHP);
        Assert.NotNull(GameObject.Find("Pierce(Clone)"));
        // The beam's end point is expected at x 4.5, on the line toward the NPC.
        Assert.True(r.lr.GetPosition(1) == new Vector3(4.5f, 1, 0));
        Engine.Run(1);
        // One damage per second: HP goes 5, 4, 3 over 2 s, with three shot feedbacks in total.
        Assert.Equal(4, target.currentHP);
        Engine.Run(1);
        Assert.Equal(3, target.currentHP);
        Assert.Equal(3, r.feedbacks.playCount);
        // Turned to +x, the gun keeps the character's facing through the return.
        while (r)
        {
            Assert.True(Quaternion.Angle(r.transform.rotation, chara.transform.rotation) < 1);
            Engine.Step(1);
        }
        Assert.False(anim.GetBool("handsTogether") || anim.GetIKPositionWeight(AvatarIKGoal.LeftHand) == 1);
        AssertBack(chara, r, 0);
    }

    static LetterS S() => Prefab<LetterS>(s =>
    {
        (s.moveSpeed, s.totalTime, s.amplitude, s.wavelength, s.burnAwayTime) = (8, 1, 0.5f, 1, 0.5f);
        (s.points, s.maxLineDistance) = (8, 4);
        var burn = new Material { name = "Burn" };
        // Three segments spaced 0.4 apart along x, all sharing one burn material, each with its
        // own damager and collider.
        s.segments = Enumerable.Range(0, 3).Select(i =>
        {
            var seg = Prefabs.Child(s.transform, "Segment " + i);
            seg.transform.localPosition = new Vector3(i - 1, 0, 0) * 0.4f;
            seg.AddComponent<MeshRenderer>().sharedMaterial = burn;
            seg.AddComponent<Damager>();
            Box(seg.AddComponent<BoxCollider>(), 0.3f);
            return seg;
        }).ToArray();
        s.lineRenderer = s.gameObject.AddComponent<LineRenderer>();
        s.lineRenderer.sharedMaterial = new Material();
        s.lineRenderer.enabled = false;
        s.feedbacks = Prefabs.Add<MMF_Player>(s.transform, "Cancel");
    });

    [Fact]
    public void CHARS_SineWaveStrike()
    {
        var chara = Player("S", S());
        var s = (LetterS)chara.nameText.letters[0];
        var segs = s.segments.Select(g => g.transform).ToArray();
        // `material` gives each renderer its own copy, so each segment's burn threshold can be
        // checked separately.
        var mats = s.segments.Select(g => g.GetComponent<Renderer>().material).ToArray();
        var cols = s.segments.Select(g => g.GetComponent<Collider>()).ToArray();

        Press(1);
        Engine.Step(1);
        Assert.True(s.lineRenderer.enabled);
        // The last of the 8 preview points lies 4 ahead of the letter at z 0.8, which gives z 4.8.
        // Its x is 0.5·sin(4) for a wavelength of 1.
        Assert.True(s.lineRenderer.GetPosition(7) == new Vector3(Mathf.Sin(4) * 0.5f, 1, 4.8f));
        // Moving while holding carries the segments along.
        var before = segs[0].position;
        chara.transform.position += Vector3.right;
        Engine.Step(1);
        // Segments follow the character exactly while the key is held.
        Assert.True(segs[0].position == before + Vector3.right);

        Release(1);
        Engine.Run(0.6f);
        // The character was moved one unit right, so the launch point is (1, 1, 0.8).
        var start = new Vector3(1, 1, 0.8f);
        foreach (var seg in segs)
        {
            var d = seg.position - start;
            // Each segment has moved more than 1 ahead along the wave x = 0.5·sin(z), and stays at
            // launch height.
            Assert.True(d.z > 1 && Math.Abs(d.x - Mathf.Sin(d.z) * 0.5f) < 1e-4f && Math.Abs(d.y) < 1e-4f);
        }
        Assert.Equal(chara.gameObject, s.segments[0].GetComponent<Damager>().source);
        Engine.Run(1);
        Assert.All(cols, c => Assert.False(c.enabled));
        // After the 0.5 s burn-away, every collider is off and each threshold sits between −0.1
        // and −0.05.
        Assert.All(mats, m => Assert.InRange(m.GetFloat("_BurnThreshold"), -0.1f, -0.05f));
        AssertBack(chara, s, 0);
    }

    static LetterT T() => Prefab<LetterT>(t =>
    {
        (t.lerpToTime, t.spinTime) = (0.1f, 0.125f);
        t.trail = Prefabs.Add<TrailRenderer>(t.transform, "Trail");
        t.trail.gameObject.SetActive(false);
        t.col = Box(t.gameObject.AddComponent<BoxCollider>(), 0.3f, on: false);
        // A flat curve at 1 keeps the spin speed constant.
        t.spinSpeedCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        t.damager = t.gameObject.AddComponent<Damager>();
        (t.leftHandGoal, t.rightHandGoal) = (Child(t, "Left"), Child(t, "Right"));
        t.onHit = new UnityEvent();
        t.feedbacks = Prefabs.Add<MMF_Player>(t.transform, "Hit");
        t.feedbacks.FeedbacksList.Add(new MMF_ParticlesInstantiation());
    });

    [Fact]
    public void CHART_SpinBlade()
    {
        var chara = Player("TT", T());
        var (blade, ext) = ((LetterT)chara.nameText.letters[0], (LetterT)chara.nameText.letters[1]);
        var hits = Counter(blade.onHit);
        // The pot sits diagonally ahead, in the path of the spin.
        var pot = Pot<BoxCollider>(new Vector3(0.7f, 1, 0.7f));
        var fx = pot.fx;

        Press(1);
        Press(2);
        Engine.Step(1);
        Assert.Same(blade.transform, ext.transform.parent);
        // The extender sits 0.07 up on the blade.
        Assert.True(ext.transform.localPosition == Vector3.up * 0.07f);
        Engine.Run(0.15f);
        // 0.15 s into the action the character is blocked; the block ends once the spin is done.
        Assert.True(chara.GetBlock());
        Engine.Run(0.1f);
        // 1080°/s for 0.125 s, counted in whole frames.
        Assert.InRange(Quaternion.Angle(chara.transform.rotation, Quaternion.identity), 135, 153);
        Assert.False(chara.GetBlock());
        // The pot is destroyed and its effect is switched on, with one hit counted.
        Assert.True(pot == null && fx.activeSelf);
        Assert.Equal(1, hits());
        // The extender flies home turning back to its resting pose.
        var last = ext.transform.rotation;
        // Steps frame by frame until the extender is destroyed, keeping the rotation from the last
        // frame it existed.
        for (; ext; Engine.Step(1))
            last = ext.transform.rotation;
        Assert.True(Quaternion.Angle(last, Quaternion.identity) < 72);
        AssertBack(chara, blade, 0);
        AssertBack(chara, ext, 1);
    }

    static LetterU U() => Prefab<LetterU>(u =>
    {
        (u.magnetForce, u.impactableBonusForce, u.maxVolume, u.audioFadeTime) = (0.1f, 0.1f, 0.5f, 0.15f);
        u.linePrefab = Prefabs.Add<LineRenderer>(null, "Magnet Line");
        u.linePrefab.gameObject.AddComponent<AudioSource>();
        // The line template is an asset, so every line or magnet audio found later was spawned.
        Engine.MakeAsset(u.linePrefab.gameObject);
        u.lineStart = Child(u, "Line Start");
        u.pitchCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        (u.leftHandGoal, u.rightHandGoal) = (Child(u, "Left"), Child(u, "Right"));
        // A radius-4 sphere is the field; both bodies about 2.1 away fall inside it.
        Box(u.gameObject.AddComponent<SphereCollider>(), 0).radius = 4;
    });

    static Rigidbody Loose(Vector3 pos)
    {
        // A body with no gravity, so the only motion it shows comes from the magnet.
        var rb = Body<Rigidbody>(pos);
        rb.useGravity = false;
        return rb;
    }

    [Fact]
    public void CHARU_Magnet()
    {
        var chara = Player("U", U());
        var u = (LetterU)chara.nameText.letters[0];
        var rb = Loose(new Vector3(1.5f, 1, 2.5f));
        var impactable = Loose(new Vector3(-1.5f, 1, 2.5f)).gameObject.AddComponent<SimpleImpactable>();
        impactable.rb = impactable.GetComponent<Rigidbody>();

        Press(1);
        Engine.Step(4);
        var fading = Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where(a => a.name.StartsWith("Magnet"));
        // Four frames in, both spawned lines' audio is partway through the fade, between 0 and
        // 0.5.
        Assert.Equal(2, fading.Count(a => a.volume > 0 && a.volume < 0.5f));
        Engine.Run(0.5f);
        // One line per body; the owner inside the field is left alone.
        var lines = Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None);
        Assert.Equal(2, lines.Length);
        Assert.All(lines, l => Assert.Equal(0.5f, l.GetComponent<AudioSource>().volume));
        // One line starts at the letter's `lineStart` and ends within 0.05 of the plain body.
        Assert.Contains(lines, l => l.GetPosition(0) == u.lineStart.position && Vector3.Distance(l.GetPosition(1), rb.position) < 0.05f);
        foreach (var body in new[] { rb, impactable.rb })
            Assert.True(Vector3.Angle(body.linearVelocity, u.lineStart.position - body.position) < 5);
        // The owner's own body inside the field does not move.
        Assert.True(chara.rb.linearVelocity == Vector3.zero);

        Release(1);
        Engine.Step(2);
        // Two frames after release, every line is gone.
        Assert.Empty(Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None));
        Engine.Run(0.3f);
        AssertBack(chara, u, 0);
    }

    static LetterV V() => Prefab<LetterV>(v =>
    {
        (v.lerpRot, v.fireSpeed, v.fireTime) = (new Vector3(-90, 0, 0), 10, 0.51f);
        v.trails = Prefabs.Child(v.transform, "Trails");
        v.trails.SetActive(false);
        (v.leftHandGoal, v.rightHandGoal) = (Child(v, "Left"), Child(v, "Right"));
        v.col = Box(v.gameObject.AddComponent<BoxCollider>(), 0.3f, on: false);
        v.onHit = new UnityEvent();
    });

    [Fact]
    public void CHARV_StraightShot()
    {
        var chara = Player("V", V());
        var v = (LetterV)chara.nameText.letters[0];
        var hits = Counter(v.onHit);
        // A solid pot at z 2, a trigger pot at z 3 and a mesh-collider pot at z 4, in the path of
        // the shot.
        var (solid, trigger, mesh) = (Pot<BoxCollider>(new Vector3(0, 1, 2)), Pot<BoxCollider>(new Vector3(0, 1, 3), true), Pot<MeshCollider>(new Vector3(0, 1, 4)));

        Press(1);
        Release(1);
        float farthest = 0;
        for (; v; Engine.Step(1))
            farthest = Mathf.Max(farthest, v.transform.position.z);
        // Along its own down axis (turned forward), 10/s for 0.51 s in whole frames.
        Assert.InRange(farthest - 0.8f, 5.1f, 5.1f + 1 / 6f + 1e-3f);
        // Both box pots break, but the mesh pot does not, and only one hit is counted.
        Assert.True(solid == null && trigger == null && mesh != null);
        Assert.Equal(1, hits());
        AssertBack(chara, v, 0);
    }

    static LetterW W() => Prefab<LetterW>(w =>
    {
        (w.lerpRot, w.fireSpeed, w.fireTime, w.angleBetween) = (new Vector3(-90, 0, 0), 5, 0.7f, 30);
        (w.leftHalf, w.rightHalf) = (Half(w, -0.044f), Half(w, 0.044f));
        (w.leftTrail, w.rightTrail) = (Prefabs.Child(w.transform, "Left Trail"), Prefabs.Child(w.transform, "Right Trail"));
        (w.leftHandGoal, w.rightHandGoal) = (Child(w, "Left"), Child(w, "Right"));
        w.gameObject.AddComponent<Rigidbody>().isKinematic = true;
    });

    static WHalf Half(LetterW w, float x)
    {
        var half = Prefabs.Add<WHalf>(w.transform, "Half");
        // The halves start 0.044 to either side of the letter's center.
        half.transform.localPosition = new Vector3(x, 0, 0);
        half.projectile = half.gameObject.AddComponent<StraightProjectile>();
        half.col = Box(half.gameObject.AddComponent<BoxCollider>(), 0.2f);
        return half;
    }

    [Fact]
    public void CHARW_SplitShot()
    {
        var chara = Player("W", W());
        var w = (LetterW)chara.nameText.letters[0];
        var (left, right) = (w.leftHalf, w.rightHalf);
        // This pot sits at the letter's held spot, so it touches the letter before firing.
        var early = Pot<BoxCollider>(new Vector3(0, 1, 0.8f));
        var pot = Pot<BoxCollider>(new Vector3(0, 1, 1.8f), true, true);
        // Widens the child shard to 2 along x so both halves pass through it.
        pot.transform.GetChild(1).localScale = new Vector3(2, 0.3f, 0.3f);
        // A flat wall 20×20 at z 3.6 for the halves to bounce off.
        Body<BoxCollider>(new Vector3(0, 1, 3.6f), 0.2f).transform.localScale = new Vector3(20, 20, 1);

        Press(1);
        Engine.Run(0.3f);
        Release(1);
        Engine.Step(2);
        // Two frames after release the halves have split by 30° in both rotation and velocity,
        // each at speed 5.
        Assert.Equal(30, Quaternion.Angle(left.transform.rotation, right.transform.rotation), 2);
        Assert.Equal(30, Vector3.Angle(left.projectile.velocity, right.projectile.velocity), 2);
        Assert.Equal(5, left.projectile.velocity.magnitude, 3);
        Engine.Run(0.55f);
        // Bounced off the wall; the pot was hit through its child collider, the one touched before Set was not.
        Assert.True(left.projectile.velocity.z < 0 && right.projectile.velocity.z < 0);
        Assert.True(pot == null && early != null);
        var was = left.transform.position;
        for (; w; Engine.Step(1))
        {
            // The halves stop, then close in from where they were.
            Assert.True(Vector3.Distance(was, left.transform.position) < 0.5f);
            was = left.transform.position;
            if (!left.col.enabled)
                Assert.True(left.projectile.velocity == Vector3.zero);
        }
        AssertBack(chara, w, 0);
    }

    static LetterX X() => Prefab<LetterX>(x =>
    {
        (x.lerpToTime, x.moveSpeed, x.moveDistance) = (0.1f, 8, 5);
        x.trigger = Box(x.gameObject.AddComponent<BoxCollider>(), 0.3f, on: false);
        x.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        x.damager = x.gameObject.AddComponent<Damager>();
        x.onHit = new UnityEvent();
    });

    [Fact]
    public void CHARX_Boomerang()
    {
        var chara = Player("X", X());
        var x = (LetterX)chara.nameText.letters[0];
        var hits = Counter(x.onHit);
        var wall = Body<BoxCollider>(new Vector3(0, 1, 3), 1);
        // A trigger in the path must not count as a hit; only the solid wall should.
        Body<BoxCollider>(new Vector3(0, 1, 1.8f), 0.5f, true);

        // Held down all along: it flies, hits the wall and comes home without a release.
        Press(1);
        Engine.Run(1);
        Assert.Equal(1, hits());
        AssertBack(chara, x, 0);
        Release(1);

        // With the wall gone, a fresh letter flies its full distance.
        Object.Destroy(wall.gameObject);
        x = (LetterX)chara.nameText.letters[0];
        hits = Counter(x.onHit);
        Press(1);
        Engine.Run(1.5f);
        // It stops 5 past the start at z 0.8, within one 1/60 s frame at speed 8.
        Assert.InRange(x.transform.position.z - 0.8f, 5, 5 + 8 / 60f);
        Release(1);
        Engine.Run(1);
        Assert.Equal(0, hits());
        AssertBack(chara, x, 0);
    }

    static LetterY Y() => Prefab<LetterY>(y =>
    {
        y.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        y.aud = y.gameObject.AddComponent<AudioSource>();
        (y.farAud, y.medAud, y.closeAud) = (new AudioClip(), new AudioClip(), new AudioClip());
        (y.leftHandGoal, y.rightHandGoal) = (Child(y, "Left"), Child(y, "Right"));
        // Senses within a radius of 8.
        Box(y.gameObject.AddComponent<SphereCollider>(), 0).radius = 8;
        y.gameObject.AddComponent<Rigidbody>().isKinematic = true;
    });

    [Fact]
    public void CHARY_DowsingRod()
    {
        var chara = Player("Y", Y());
        var y = (LetterY)chara.nameText.letters[0];
        var mat = y.GetComponent<MeshRenderer>().material;
        Engine.Run(0.5f);
        // With nothing to sense, the rod stays black and silent.
        Assert.True(mat.color == Color.black && !y.aud.isPlaying);

        Body<BoxCollider>(new Vector3(0, 1, 1.3f));
        // Only the tagged body counts. At z 1.8 it is close, giving the close sound and a green
        // color.
        var dowsable = Body<BoxCollider>(new Vector3(0, 1, 1.8f));
        dowsable.tag = "Dowsable";
        Press(1);
        Engine.Run(1.5f);
        Assert.Same(y.closeAud, y.aud.playedClips.Last());
        Assert.True(mat.color == Color.green);
        // The untagged body half a unit away does not count.
        dowsable.transform.position = new Vector3(0, 1, 6.8f);
        Engine.Run(1.5f);
        Assert.Same(y.farAud, y.aud.playedClips.Last());
        // Moved 5 further away, it gives the far sound and a darker green.
        Assert.True(mat.color == new Color(0, 0.25f, 0));

        Release(1);
        Engine.Run(0.5f);
        AssertBack(chara, y, 0);
    }

    static LetterZ Z() => Prefab<LetterZ>(z =>
    {
        z.lerpRot = new Vector3(90, 0, 0);
        z.anim = z.gameObject.AddComponent<Animator>();
        z.onBounce = new UnityEvent();
        (z.leftHandGoal, z.rightHandGoal) = (Child(z, "Left"), Child(z, "Right"));
        Box(z.gameObject.AddComponent<BoxCollider>(), 0.6f);
        z.gameObject.AddComponent<Rigidbody>().isKinematic = true;
    });

    static StraightProjectile Shot(float y, bool trigger) => Make<StraightProjectile>(p =>
    {
        (p.transform.position, p.velocity, p.useTrigger) = (new Vector3(-0.475f, y, 1.6f), new Vector3(0, 0, -3), trigger);
        Box(p.gameObject.AddComponent<BoxCollider>(), 0.1f, trigger);
    });

    [Fact]
    public void CHARZ_SpringShieldGroup()
    {
        var chara = Player("ZZ", Z());
        var (z0, z1) = ((LetterZ)chara.nameText.letters[0], (LetterZ)chara.nameText.letters[1]);
        var bounces = Counter(z1.onBounce);
        Press(1);
        Press(2);
        Engine.Run(0.4f);
        Assert.Equal(2, z0.groupSize);
        // The two Z's form a group of two and sit at local x ±0.475.
        Assert.Equal(-0.475f, chara.transform.InverseTransformPoint(z0.transform.position).x, 3);
        Assert.Equal(0.475f, chara.transform.InverseTransformPoint(z1.transform.position).x, 3);

        // The trigger shot at height 1.1 is expected to bounce to +3, while the solid one at 0.9
        // keeps its velocity.
        var (shot, solid) = (Shot(1.1f, true), Shot(0.9f, false));
        // The NPC walks toward the second Z. It is expected to be thrown back, have its movement
        // reversed, end at 6 HP, and give the second Z one bounce.
        var npc = Npc(new Vector3(1.2f, 0, 2.2f));
        npc.movement = new Vector3(0, 0, -2);
        Engine.Run(0.4f);
        Assert.True(shot.velocity == new Vector3(0, 0, 3) && solid.velocity == new Vector3(0, 0, -3));
        Assert.True(z0.anim.GetBool("Spring") && z1.anim.GetBool("Spring"));
        Assert.True(npc.impact.z > 0 && npc.movement == new Vector3(0, 0, 2));
        Assert.Equal(1, bounces());
        Assert.Equal(6, npc.currentHP);

        Release(1);
        Release(2);
        Engine.Run(0.5f);
        AssertBack(chara, z0, 0);
        AssertBack(chara, z1, 1);
    }

    [Fact]
    public void WhileALetterIsHeldTheOthersGoStraightBack()
    {
        // Seven letters with slot keys 1 to 7; the first is pressed before the others.
        var chara = Player("VRTUWYZ", V(), R(), T(), U(), W(), Y(), Z());
        var held = chara.nameText.letters[0];
        Press(1);
        var others = chara.nameText.letters.Skip(1).ToArray();
        for (int n = 2; n <= 7; n++)
            Press(n);
        Engine.Step(1);
        // Only the first letter counts as held.
        Assert.Equal(new[] { held }, chara.heldLetters);
        for (int i = 0; i < others.Length; i++)
            Assert.True(others[i] == null && chara.nameText.letters[i + 1].owner == null);
    }
}
