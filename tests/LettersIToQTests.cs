using System;
using System.Linq;
using LORMEZA;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

// Letters I to Q, each used from a player's name through its quick action.
public class LettersIToQTests : LetterTest
{
    [Fact]
    public void CHARI_SwordCombo()
    {
        // Two I's: the first becomes the blade in the right hand, and the second becomes an
        // extender attached to that blade.
        var chara = Player("II", Prefab<LetterI>(i =>
        {
            // Holding the blade at 90° about x is why the extender is later expected to turn back
            // between 20° and 60° on its way home.
            i.lerpRot = new Vector3(90, 0, 0);
            i.trail = Prefabs.Child(i.transform, "Trail");
            i.handPos = Prefabs.Child(i.transform, "Hand Pos").transform;
            i.damager = i.gameObject.AddComponent<Damager>();
            i.aud = i.gameObject.AddComponent<AudioSource>();
            (i.swing1Aud, i.swing2Aud) = (new AudioClip(), new AudioClip());
            i.col = Box(i.gameObject.AddComponent<BoxCollider>(), 0.2f);
            ((BoxCollider)i.col).center = Vector3.up * 0.5f;
            i.feedbacks = Prefabs.Add<MMF_Player>(i.transform, "Hit");
            i.feedbacks.FeedbacksList.Add(new MMF_ParticlesInstantiation());
            (i.trailStart1, i.trailStop1, i.trailStart2, i.trailStop2) = (0.05f, 0.3f, 0.05f, 0.3f);
        }));
        var anim = chara.GetComponent<Animator>();
        var blade = (LetterI)chara.nameText.letters[0];
        var ext = (LetterI)chara.nameText.letters[1];
        // Both bodies sit in front of the character, in reach of the swing, but only the
        // non-trigger one should play the hit feedback.
        Body<SimpleImpactable>(new Vector3(0.4f, 1, 0.6f));
        Body<SimpleImpactable>(new Vector3(0.4f, 1, 0.6f), 0.3f, true); // a trigger: no feedback
        Press(1);
        // After seven frames the blade has to be parented to the hand, and the character is
        // blocked from everything except its letters.
        Engine.Step(7);
        Assert.Same(chara.rightHand, blade.transform.parent);
        Assert.True(chara.blockExceptLetters);
        Press(2);
        Assert.Same(blade.transform, ext.transform.parent);

        anim.Play("Attack");
        Engine.Step(2);
        // Two frames into the attack the 0.05 s trail start has not yet been reached, so the
        // collider is still off.
        Assert.False(blade.col.enabled);
        Engine.Run(0.1f);
        Assert.True(blade.col.enabled && ext.col.enabled);
        // Only one feedback plays, even though the blade and the extender both overlap the bodies;
        // the trigger body adds none.
        Assert.Equal(1, blade.feedbacks.playCount);
        Release(1);
        // Releasing and pressing again during the swing is expected to set the animator's `attack`
        // flag for a follow-up swing. By 0.3 s the blade's collider is off again.
        Press(1);
        Engine.Run(0.3f);
        Assert.True(anim.GetBool("attack") && !blade.col.enabled);

        anim.Play("Attack2");
        Engine.Step(1);
        // The clip list shows the first swing's clip followed by the second, in that order.
        Assert.Equal(new[] { blade.swing1Aud, blade.swing2Aud }, blade.aud.playedClips);
        anim.Play("Idle");
        Engine.Step(4);
        Assert.False(chara.blockExceptLetters);
        // The extender turns back from the blade's 90° toward its rest pose on the way home.
        Assert.InRange(Quaternion.Angle(Quaternion.identity, ext.transform.rotation), 20, 60);
        Engine.Run(0.2f);
        AssertBack(chara, blade, 0);
        AssertBack(chara, ext, 1);
    }

    [Fact]
    public void CHARJ_GrapplingHook()
    {
        // Two J's, so the second letter's hook sits `extenderSpace` (2) further out than the first
        // letter's hook.
        var chara = Player("JJ", Prefab<LetterJ>(j =>
        {
            (j.lerpPos, j.lerpRot, j.extenderSpace) = (new Vector3(0, 1, 1), new Vector3(90, 0, 0), 2);
            j.extender = Prefabs.Child(j.transform, "Extender").transform;
            j.extendedPostion = Prefabs.Child(j.transform, "Extended").transform;
            j.extendedPostion.localPosition = Vector3.up * 2;
            j.extendedScale = new Vector3(1, 4, 1);
            j.hook = Prefabs.Add<Hook>(j.extender, "Hook");
            j.colliders = new Collider[] { Box(j.hook.gameObject.AddComponent<BoxCollider>(), 1) };
        }));
        var j = (LetterJ)chara.nameText.letters[0];
        // The near target at z 3 is in reach of the first hook. Gravity is off so that the body
        // stays put until it is caught.
        var target = Body<Hookable>(new Vector3(0, 1, 3), 0.5f);
        target.rb = target.gameObject.AddComponent<Rigidbody>();
        target.rb.useGravity = false;
        // Beyond the leader's hook: only the extender's hook (2 further out) reaches it.
        var far = Body<Hookable>(new Vector3(0, 1, 5.5f), 0.5f);
        far.rb = far.gameObject.AddComponent<Rigidbody>();
        far.rb.useGravity = false;
        Press(1);
        Press(2);
        Engine.Run(0.6f);
        // After 0.6 s of holding, the extender has to reach exactly `extendedScale`, fully out.
        Assert.Equal(j.extendedScale, j.extender.localScale);
        Release(1);
        // Releasing slot 1 catches whatever each hook overlaps. A caught body becomes a child of
        // its hook and turns kinematic.
        Engine.Step(1);
        Assert.Same(j.hook.transform, target.transform.parent);
        // `root` has to point at the target's own transform.
        Assert.Same(target.transform, target.root);
        Assert.Same(((LetterJ)chara.nameText.letters[1]).hook.transform, far.transform.parent);
        Assert.True(target.rb.isKinematic && !target.rb.useGravity);

        Engine.Run(0.5f);
        // 0.5 s later the target sits on the hook (local offset under 1e-3) and has been pulled
        // back past z 2.
        Assert.True(target.transform.localPosition.magnitude < 1e-3 && target.transform.position.z < 2);
        Engine.Run(0.6f);
        // After the pull, both bodies are let go, and gravity and dynamics are restored on each.
        Assert.True(target.transform.parent == null && !target.rb.isKinematic && target.rb.useGravity);
        Assert.True(far.transform.parent == null && !far.rb.isKinematic && far.rb.useGravity);
        Engine.Run(0.6f);
        AssertBack(chara, j, 0);
    }

    [Fact]
    public void CHARK_SpiralSpinner()
    {
        var chara = Player("K", Prefab<LetterK>(k =>
        {
            // The test works out the spiral's expected radius from the letter's own fields.
            k.lerpPos = new Vector3(0, 1, 1);
            k.damager = k.gameObject.AddComponent<Damager>();
            k.damageCollider = Box(k.gameObject.AddComponent<BoxCollider>(), 0.3f);
            // A kinematic rigidbody lets the trigger collider pick up contacts with static
            // colliders.
            k.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }));
        var k = (LetterK)chara.nameText.letters[0];
        int hits = 0;
        k.onHit.AddListener(() => hits++);
        Press(1);
        // The damager's source is expected to be set when the letter is used, before any frame
        // runs.
        Assert.Same(chara.gameObject, k.damager.source);
        Engine.Step(12);
        var p = k.transform.position - chara.transform.position;
        // The angle turned is measured from straight ahead (+z), in degrees. At 0° the radius is
        // `lerpPos.z` (1), and it grows by `outSpeed` units per `circleSpeed` degrees.
        float turned = Mathf.Atan2(p.x, p.z) * Mathf.Rad2Deg;
        Assert.Equal(k.lerpPos.z + k.outSpeed * turned / k.circleSpeed, new Vector3(p.x, 0, p.z).magnitude, 3);

        // A box on the +x side, placed for the spiral to pass through; a single overlap must raise
        // `onHit` exactly once.
        Body<BoxCollider>(new Vector3(1.75f, 1, 0), 0.5f);
        Engine.Run(0.3f);
        Assert.Equal(1, hits);
        Engine.Run(0.2f);
        AssertBack(chara, k, 0);
    }

    [Fact]
    public void CHARL_AutoTurret()
    {
        var go = new GameObject("Bullet");
        // The bullet template is kept inactive and turned into an asset, so the copies the turret
        // spawns are the only live projectiles found below.
        go.SetActive(false);
        var bullet = go.AddComponent<StraightProjectile>();
        Engine.MakeAsset(go);
        var chara = Player("L", Prefab<LetterL>(l =>
        {
            l.lerpPos = new Vector3(0, 0.5f, 1.5f);
            l.bullet = bullet;
            (l.fireTime, l.timeBetweenBullets) = (2, 0.5f);
            l.pivot = Prefabs.Child(l.transform, "Pivot").transform;
            l.bulletSpawn = Prefabs.Child(l.transform, "Spawn").transform;
            l.bulletSpawn.localPosition = Vector3.forward * 0.5f;
            l.col = Box(l.gameObject.AddComponent<BoxCollider>(), 0.5f, false);
            l.audioSource = l.gameObject.AddComponent<AudioSource>();
        }));
        var l = chara.nameText.letters[0];
        Press(1);
        Engine.Run(0.6f);
        Release(1);
        // 0.6 s held plus 2.05 s after release covers the whole 2 s firing window.
        Engine.Run(2.05f);
        var shots = Object.FindObjectsByType<StraightProjectile>(FindObjectsSortMode.None);
        Assert.InRange(shots.Length, 3, 4);
        // Every shot has to name the turret letter as its source and move at 10 units/s.
        Assert.All(shots, s => Assert.True(s.source == l.gameObject && Math.Abs(s.velocity.magnitude - 10) < 1e-3));
        // The first and last shots are more than 90° apart, so the turret turned while it was
        // firing.
        Assert.True(Vector3.Angle(shots.First().velocity, shots.Last().velocity) > 90);
        Engine.Run(0.6f);
        AssertBack(chara, l, 0);
    }

    [Fact]
    public void CHARM_SpikedShieldGroup()
    {
        var chara = Player("MM", Prefab<LetterM>(m =>
        {
            m.lerpPos = new Vector3(0, 1, 1);
            m.spikes = Prefabs.Child(m.transform, "Spikes").transform;
            m.damager = m.gameObject.AddComponent<Damager>();
            m.leftHandGoal = Prefabs.Child(m.transform, "Left").transform;
            // The left grip point is offset 0.3 to the left. The test compares hand IK positions
            // against it.
            m.leftHandGoal.localPosition = Vector3.left * 0.3f;
            m.rightHandGoal = Prefabs.Child(m.transform, "Right").transform;
            m.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            Box(m.gameObject.AddComponent<BoxCollider>(), 0.3f);
        }));
        var anim = chara.GetComponent<Animator>();
        var (m0, m1) = ((LetterM)chara.nameText.letters[0], (LetterM)chara.nameText.letters[1]);
        Press(1);
        Press(2);
        Engine.Run(0.6f);
        // With both M's deployed, they form a group of two and sit at local x −0.5 and +0.5.
        Assert.Equal(2, m1.groupSize);
        Assert.Equal(-0.5f, chara.transform.InverseTransformPoint(m0.transform.position).x, 3);
        Assert.Equal(0.5f, chara.transform.InverseTransformPoint(m1.transform.position).x, 3);
        Assert.True(anim.GetBool("handsInFront"));
        var grip = m0.leftHandGoal.position;
        // The left hand's IK goal lies on the first shield's left grip.
        Assert.True(Vector3.Distance(grip, anim.GetIKPosition(AvatarIKGoal.LeftHand)) < 1e-3);

        Release(1);
        Engine.Step(2);
        // Once the first M is released, the second becomes the only member of its group, at index
        // 0. It takes over the left-hand grip at the same world point, so the hand does not move.
        Assert.Equal((1, 0), (m1.groupSize, m1.groupIndex));
        Assert.Equal(1, anim.GetIKPositionWeight(AvatarIKGoal.LeftHand));
        Assert.True(Vector3.Distance(grip, m1.leftHandGoal.position) < 1e-3);
        Assert.True(Vector3.Distance(grip, anim.GetIKPosition(AvatarIKGoal.LeftHand)) < 1e-3);

        int hits = 0;
        m1.onHit.AddListener(() => hits++);
        Body<BoxCollider>(m1.transform.position);
        // Only the box collider counts as a hit, which makes the expected count 1.
        Body<MeshCollider>(m1.transform.position); // ignored
        Engine.Step(2);
        Assert.Equal(1, hits);
        Release(2);
        Engine.Run(0.6f);
        AssertBack(chara, m0, 0);
        AssertBack(chara, m1, 1);
    }

    [Fact]
    public void CHARN_SpringPad()
    {
        var chara = Player("N", Prefab<LetterN>(n =>
        {
            n.lerpPos = new Vector3(0, 0.5f, 1.5f);
            // The pad stays out for 1 s, so the 1.6 s run that follows is enough for it to have
            // gone back.
            n.stayTime = 1;
            n.anim = n.gameObject.AddComponent<Animator>();
            n.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            var pad = Box(n.gameObject.AddComponent<BoxCollider>(), 1);
            // The pad is 3 wide along x, so bodies approaching from ±1.2 on either side reach it
            // within two frames.
            pad.size = new Vector3(3, 1, 1);
            n.cols = new Collider[] { pad };
        }));
        var n = (LetterN)chara.nameText.letters[0];
        int top = 0, bottom = 0;
        n.onTopHit.AddListener(() => top++);
        n.onBottomHit.AddListener(() => bottom++);
        Press(1);
        Engine.Run(0.6f);
        // A trigger projectile comes in from the right, moving −x at 5. It is expected to leave at
        // +5.
        var shot = Body<StraightProjectile>(new Vector3(1.2f, 0.5f, 1.5f), 0.3f, true);
        shot.useTrigger = true;
        shot.velocity = new Vector3(-5, 0, 0);
        var npc = Object.Instantiate(Prefabs.Npc(), new Vector3(-1.2f, 0, 1.5f), Quaternion.identity).GetComponent<Chara>();
        // An NPC walks in from the left at +2. It has to be pushed hard toward −x and its movement
        // reversed.
        npc.movement = new Vector3(2, 0, 0);
        Engine.Step(2);
        Assert.Equal(new Vector3(5, 0, 0), shot.velocity);
        // One top hit and one bottom hit are expected between the shot and the NPC.
        Assert.Equal((1, 1), (top, bottom));
        Assert.True(npc.impact.x < -9);
        Assert.Equal(new Vector3(-2, 0, 0), npc.movement);
        Engine.Run(1.6f);
        AssertBack(chara, n, 0);
    }

    [Fact]
    public void CHARO_BlockShield()
    {
        var chara = Player("OO", Prefab<LetterO>(o =>
        {
            o.lerpPos = new Vector3(0, 1, 0.8f);
            // Blocking lasts 1 s; the 1.5 s run after the projectile checks lets both shields come
            // home.
            o.blockTime = 1;
            o.colliders = Prefabs.Child(o.transform, "Colliders");
            // The blocking collider lives on a child that stays inactive until the shield deploys.
            Box(o.colliders.AddComponent<BoxCollider>(), 0.3f, false);
            o.colliders.SetActive(false);
            o.rb = o.gameObject.AddComponent<Rigidbody>();
            o.rb.isKinematic = true;
        }));
        var (o0, o1) = ((LetterO)chara.nameText.letters[0], (LetterO)chara.nameText.letters[1]);
        Press(1);
        Engine.Run(0.3f);
        Press(2);
        Engine.Run(0.3f);
        Assert.True(o0.deployed && o1.deployed);
        // The second O deploys about one unit above the first, stacked on top of it.
        Assert.Equal(1, o1.transform.position.y - o0.transform.position.y, 1);

        // Both projectiles start on the lower shield. The foe's shot ends at the exact position
        // asserted below, while the character's own shot stays low.
        var foe = Body<StraightProjectile>(o0.transform.position, 0.3f, true);
        var own = Body<StraightProjectile>(o0.transform.position, 0.3f, true);
        own.source = chara.gameObject;
        Engine.Step(1);
        Assert.Equal(new Vector3(-10000, 10000, -10000), foe.transform.position);
        Assert.True(own.transform.position.y < 10);
        Engine.Run(1.5f);
        AssertBack(chara, o0, 0);
        AssertBack(chara, o1, 1);
    }

    static LetterQ Q() => Prefab<LetterQ>(q =>
    {
        q.lerpPos = new Vector3(0, 1, 1.5f);
        // The bomb explodes `delay` (1 s) after it lands. Its collider, sparks and damager all
        // start off.
        q.delay = 1;
        q.rb = q.gameObject.AddComponent<Rigidbody>();
        (q.rb.isKinematic, q.rb.useGravity) = (true, false);
        q.col = Box(q.gameObject.AddComponent<BoxCollider>(), 0.3f, false);
        q.col.enabled = false;
        q.sparks = Prefabs.Child(q.transform, "Sparks");
        q.sparks.SetActive(false);
        q.explosion = new GameObject("Explosion");
        q.explosion.SetActive(false);
        q.explosion.AddComponent<ExplosionForce>();
        // The explosion template is an inactive asset, so `Explosions` finds only explosions that
        // were spawned.
        Engine.MakeAsset(q.explosion);
        q.rend = q.gameObject.AddComponent<MeshRenderer>();
        q.redMat = new Material();
        q.damager = Prefabs.Child(q.transform, "Damager");
        q.damager.SetActive(false);
    });

    /// <summary>
    /// Finds live explosion components only. An empty result means nothing went off.
    /// </summary>
    static ExplosionForce[] Explosions() => Object.FindObjectsByType<ExplosionForce>(FindObjectsSortMode.None);

    [Fact]
    public void CHARQ_TimedBomb()
    {
        var chara = Player("Q", Q());
        var q = (LetterQ)chara.nameText.letters[0];
        Press(1);
        Engine.Run(0.55f);
        // At 0.55 s the bomb is lit and has gone dynamic, which lets the impact below move it.
        Assert.True(q.sparks.activeSelf && !q.rb.isKinematic);
        float y = q.transform.position.y;
        // A push of 3 to the right: after 0.35 s the bomb has fallen more than 0.3 and moves right
        // at exactly 3.
        q.AddImpact(Vector3.right, 3);
        Engine.Run(0.35f);
        Assert.True(q.transform.position.y < y - 0.3f);
        Assert.Equal(3, q.rb.linearVelocity.x, 3);
        Engine.Run(0.5f);
        // 1.4 s after the press nothing has gone off yet; by 1.6 s there is exactly one explosion.
        Assert.Empty(Explosions());
        Engine.Run(0.2f);
        Assert.Single(Explosions());
        Assert.True(q.damager.activeSelf);
        Engine.Run(0.25f);
        // 0.25 s after the blast, the damager is off and the renderer is hidden.
        Assert.False(q.damager.activeSelf || q.rend.enabled);
        Engine.Run(0.6f);
        AssertBack(chara, q, 0);
    }

    [Fact]
    public void ABlockedSpotFlashesRedAndTheBombComesBackUnlit()
    {
        var chara = Player("Q", Q());
        var q = (LetterQ)chara.nameText.letters[0];
        // A solid box placed in the bomb's way, so the bomb turns red, never lights its sparks and
        // never explodes.
        Body<BoxCollider>(new Vector3(0, 3, 1.5f), 1);
        Press(1);
        Engine.Run(0.55f);
        Assert.Same(q.redMat, q.rend.sharedMaterial);
        Assert.False(q.sparks.activeSelf);
        Engine.Run(0.5f);
        AssertBack(chara, q, 0);
        Assert.Empty(Explosions());
    }
}
