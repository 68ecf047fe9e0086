/*
 * Drives the level components through the test engine. Each test builds objects with Make or Zone,
 * advances frames with Engine.Step or seconds with Engine.Run, then checks the effect on the
 * GameManager, the Yarn variable store, transforms, materials or render features. Switch-driven
 * parts read and write a Yarn bool stored under a "$"-prefixed name, so Var looks up "$name" while
 * SetBool takes the bare name. Tests that change scenes register their scene builders with
 * Engine.RegisterScene before any load starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using LORMEZA;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;
using Xunit;
using Yarn.Unity;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// Level logic: switches, triggers, doors, chests, coins, seeded placement, portals, sun and render features.
public class LevelTests : EngineTest
{
    /// <summary>
    /// Loads the profile asset and sets its charaName to the requested string, so each profile
    /// carries the name it was asked for.
    /// </summary>
    static CharacterProfile Profile(string name)
    {
        var p = Prefabs.Asset<CharacterProfile>(name);
        p.charaName = name;
        return p;
    }

    /// <summary>
    /// Reads a Yarn bool by its full stored name. A missing variable, or one that is not a bool,
    /// reads as false, so "unset" and "false" look the same here.
    /// </summary>
    static bool Var(string name) => GameManager.instance.dialogueRunner.VariableStorage.TryGetValue(name, out bool v) && v;
    /// <summary>
    /// Instantiates the prefab's whole GameObject at the point with no rotation, then returns the
    /// Chara on its root.
    /// </summary>
    static Chara Spawn(Component prefab, Vector3 at) => Object.Instantiate(prefab.gameObject, at, Quaternion.identity).GetComponent<Chara>();
    /// <summary>
    /// Angle in degrees between the local rotation and identity. It reads 0 for an untouched
    /// transform and 90 after a quarter turn about any axis, so lid and door checks don't depend on
    /// the swing axis.
    /// </summary>
    static float Angle(Transform t) => Quaternion.Angle(Quaternion.identity, t.localRotation);

    // A loose box with a body, so the physics step sends it trigger messages.
    static Rigidbody Body(Vector3 at, bool trigger = false) => Make<Rigidbody>(r =>
    {
        r.useGravity = false;
        r.transform.position = at;
        r.gameObject.AddComponent<BoxCollider>().isTrigger = trigger;
    });

    /// <summary>
    /// A trigger box at the given position. fill runs last, after the position and collider are
    /// set.
    /// </summary>
    static T Zone<T>(Vector3 at, Action<T> fill = null) where T : Component => Make<T>(c =>
    {
        c.transform.position = at;
        c.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        fill?.Invoke(c);
    });

    /// <summary>
    /// Records each state callback as "on" or "off" plus the sceneLoad flag, so LEVEL1 can tell
    /// which callback ran and whether it came from a load.
    /// </summary>
    class CountSwitch : PersistentSwitch
    {
        public List<string> calls = new List<string>();
        public override void SetToSwitched(bool sceneLoad) => calls.Add("on " + sceneLoad);
        public override void SetToUnswitched(bool sceneLoad) => calls.Add("off " + sceneLoad);
    }

    // The host's narration view: it keeps each line and finishes it at once.
    class Lines : DialogueViewBase
    {
        public List<string> said = new List<string>();
        public override void RunLine(LocalizedLine line, Action done) { said.Add(line.Text.Text); done(); }
    }

    /// <summary>
    /// Scene "cave" is registered with the number 3, which shows up in the stored name: a local
    /// switch on "door" uses "$sc3_door". At load the unset variable calls SetToUnswitched with
    /// sceneLoad true. The second ChangeState(true) adds no call, because the switch is already on.
    /// </summary>
    [Fact]
    public void LEVEL1_SavedSwitchState()
    {
        Game();
        CountSwitch s = null;
        Engine.RegisterScene("cave", () => s = Make<CountSwitch>(c => { c.switchVariable = "door"; c.local = true; }), 3);
        SceneManager.LoadScene("cave");
        Engine.Step(2);
        Assert.Equal("$sc3_door", s.TrueVarName());
        Assert.Equal(new[] { "off True" }, s.calls);
        s.ChangeState(true);
        s.ChangeState(true);
        Assert.Equal(new[] { "off True", "on False" }, s.calls);
        s.ToggleState();
        Assert.False(Var("$sc3_door"));
        Assert.Equal("off False", s.calls.Last());
        // A leading "$" in switchVariable is not doubled: "$door" still maps to "$sc3_door". With
        // local off, the name is used as written.
        s.switchVariable = "$door";
        Assert.Equal("$sc3_door", s.TrueVarName());
        s.local = false;
        Assert.Equal("$door", s.TrueVarName());
    }

    /// <summary>
    /// The three switches are built in the order v, r, none. "v" was already true, so it raises
    /// onSwitched at start. "r" was true but has resetOnStart, so it raises on, then off, and
    /// clears "$r". "none" was never set, so it raises offSwitched. The log follows creation order.
    /// </summary>
    [Fact]
    public void LEVEL2_VariableSwitchEvents()
    {
        var gm = Game();
        gm.SetBool("v", true);
        gm.SetBool("r", true);
        var log = new List<string>();
        foreach (var (v, reset) in new[] { ("v", false), ("r", true), ("none", false) })
            Make<VariableSwitch>(s =>
            {
                (s.switchVariable, s.resetOnStart) = (v, reset);
                s.onSwitched.AddListener(() => log.Add(v + " on"));
                s.offSwitched.AddListener(() => log.Add(v + " off"));
            });
        Engine.Step();
        Assert.Equal(new[] { "v on", "r on", "r off", "none off" }, log);
        Assert.False(Var("$r"));
    }

    /// <summary>
    /// TryEvent fires possibleEvent only when the component is enabled, A is in the party and the
    /// variable is still unset. Firing sets "$met", so the repeat call and a later event on "met"
    /// are both blocked.
    /// </summary>
    [Fact]
    public void LEVEL3_OneTimeEvent()
    {
        var gm = Game();
        var a = Profile("A");
        int fired = 0;
        // Every event built here requires A in the party and uses "met" unless given another
        // variable.
        OneTimeEvent Event(string v = "met") => Make<OneTimeEvent>(o =>
        {
            o.switchVariable = v;
            o.inPartyRequirements = new[] { a };
            o.possibleEvent.AddListener(() => fired++);
        });
        var e = Event();
        Engine.Step();
        e.TryEvent();
        e.enabled = false;
        gm.inParty.Add(a);
        e.TryEvent();
        Assert.Equal(0, fired);
        e.enabled = true;
        e.TryEvent();
        e.TryEvent();
        Assert.Equal(1, fired);
        Assert.True(Var("$met"));
        var later = Event();
        Engine.Step();
        later.TryEvent();
        Assert.Equal(1, fired);
        var (u1, u2) = (Event(""), Event("")); // unnamed: neither blocks the other
        Engine.Step();
        u1.TryEvent();
        u2.TryEvent();
        Assert.Equal(3, fired);
    }

    /// <summary>
    /// The machines get 50 fixed steps per second (fixedDeltaTime .02 s), so about 50 m/s per
    /// second of push. "m1" with time 1 stops after 1 s, leaving about 50 in both linear z and
    /// angular y after Run(2). "m0" with time 0 keeps pushing the whole 2 s and reaches about 100.
    /// </summary>
    [Fact]
    public void LEVEL4_SwitchDrivenMachine()
    {
        Game();
        // 2500 × fixedDeltaTime², the force the machine scales by fixedDeltaTime: +1 m/s each fixed step.
        MachineActivate Machine(float time) => Make<MachineActivate>(m =>
        {
            (m.switchVariable, m.time, m.centerOfMassAtOrigin) = ("m" + time, time, true);
            (m.linearForce, m.torque) = (new Vector3(0, 0, 2500), new Vector3(0, 2500, 0));
            m.rb = m.gameObject.AddComponent<Rigidbody>();
            (m.rb.useGravity, m.rb.centerOfMass) = (false, Vector3.one);
        });
        var (once, ever) = (Machine(1), Machine(0));
        Engine.Step();
        // centerOfMassAtOrigin has replaced the Vector3.one set in the builder with zero by the
        // first step.
        Assert.Equal(Vector3.zero, once.rb.centerOfMass);
        once.ChangeState(true);
        ever.ChangeState(true);
        Engine.Run(2);
        Assert.InRange(once.rb.linearVelocity.z, 49.5f, 51.5f);
        Assert.InRange(once.rb.angularVelocity.y, 49.5f, 51.5f);
        Assert.InRange(ever.rb.linearVelocity.z, 98.5f, 101.5f);
        // Switching off stops the push. With gravity off and nothing else acting, the velocity
        // read before Run(1) is still exact afterwards.
        ever.ChangeState(false);
        float v = ever.rb.linearVelocity.z;
        Engine.Run(1);
        Assert.Equal(v, ever.rb.linearVelocity.z);
    }

    /// <summary>
    /// At start each lamp snaps to the intensity its variable asks for: "lamp" is unset so .2, and
    /// "lit" was set before creation so 1. ChangeState tweens over tweenTime .5 s. At .25 s the
    /// value is part way, by .55 s it reaches 1, and switching off brings it back to .2 in the same
    /// time.
    /// </summary>
    [Fact]
    public void LEVEL5_SwitchDrivenLight()
    {
        var gm = Game();
        LerpLight Lamp(string v) => Make<LerpLight>(l =>
        {
            (l.switchVariable, l.onIntensity, l.offIntensity, l.tweenTime) = (v, 1, .2f, .5f);
            l.dirLight = l.gameObject.AddComponent<Light>();
        });
        var lamp = Lamp("lamp");
        gm.SetBool("lit", true);
        var lit = Lamp("lit");
        Engine.Step();
        Assert.Equal((.2f, 1f), (lamp.dirLight.intensity, lit.dirLight.intensity));
        lamp.ChangeState(true);
        Engine.Run(.25f);
        Assert.InRange(lamp.dirLight.intensity, .3f, .99f);
        Engine.Run(.3f);
        Assert.Equal(1, lamp.dirLight.intensity, 3);
        lamp.ChangeState(false);
        Engine.Run(.55f);
        Assert.Equal(.2f, lamp.dirLight.intensity, 3);
    }

    /// <summary>
    /// Turning the gate on first cuts to the transition camera: at .5 s the game is blocked,
    /// cam.Priority is 12 and the gate hasn't moved. The 1 s move of 3 up starts after that: it is
    /// part way at 1.6 s and done by 2.1 s. At 2.1 s the priority is back to 9 while the block
    /// still holds; the block is gone by 3.1 s.
    /// </summary>
    [Fact]
    public void LEVEL6_SwitchDrivenMoverWithCameraCut()
    {
        var gm = Game();
        var cam = Make<CinemachineVirtualCamera>();
        LerpPos Mover() => Make<LerpPos>(l => (l.switchVariable, l.lerpAmount, l.lerpTime, l.transitionCamera) = ("gate", Vector3.up * 3, 1, cam));
        var gate = Mover();
        Engine.Step();
        gate.ChangeState(false);
        gate.ChangeState(true);
        Engine.Run(.5f);
        Assert.Equal((true, 12, 0f), (gm.GetBlock(), cam.Priority, gate.transform.position.y));
        Engine.Run(1.1f);
        Assert.InRange(gate.transform.position.y, .1f, 2.9f);
        Engine.Run(.5f);
        Assert.Equal((true, 9), (gm.GetBlock(), cam.Priority));
        Assert.Equal(3, gate.transform.position.y, 3);
        Engine.Run(1);
        Assert.False(gm.GetBlock());
        // A second mover on the now-true "gate" is already at y 3 after one step, with no move to
        // watch.
        var again = Mover();
        Engine.Step();
        Assert.Equal(3, again.transform.position.y);
    }

    /// <summary>
    /// Turning the wheel off while it is already off leaves it at identity. On turns it 90° about y
    /// over lerpTime 1 s, and off turns it back to identity in the same time.
    /// </summary>
    [Fact]
    public void LEVEL7_SwitchDrivenRotator()
    {
        Game();
        var wheel = Make<LerpRot>(l => (l.switchVariable, l.lerpAmount, l.lerpTime) = ("wheel", new Vector3(0, 90, 0), 1));
        Engine.Step();
        wheel.ChangeState(false);
        Assert.Equal(0, Angle(wheel.transform));
        wheel.ChangeState(true);
        Engine.Run(1.1f);
        Assert.Equal(90, wheel.transform.eulerAngles.y, 1);
        wheel.ChangeState(false);
        Engine.Run(1.1f);
        Assert.Equal(0, Angle(wheel.transform), 1);
    }

    /// <summary>
    /// The cave has a default door, door "c1" at (1,0,7) and two checkpoints that both name "c1".
    /// Setting "cp" replaces the party with A and B. Setting "cp2", with an empty party list,
    /// leaves the party as it is.
    /// </summary>
    [Fact]
    public void LEVEL8_Checkpoint()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        data.playerCharacter = Prefabs.Player();
        var (a, b) = (Profile("A"), Profile("B"));
        Engine.RegisterScene("cave", () =>
        {
            Make<Door>(d => d.defaultDoor = true);
            Make<Door>(d => d.doorName = "c1").transform.position = new Vector3(1, 0, 7);
            Make<Checkpoint>(c => (c.switchVariable, c.doorName, c.party, c.resetParty) = ("cp", "c1", new[] { a, b }, true));
            Make<Checkpoint>(c => (c.switchVariable, c.doorName, c.party) = ("cp2", "c1", new CharacterProfile[0]));
        });
        var gm = Game(data);
        GameManager.StartSceneTransition("cave", "");
        Engine.Step(3);
        gm.SetBool("cp", true);
        gm.SetBool("cp2", true); // no resetParty: the party stays
        Assert.Equal(new[] { a, b }, gm.inParty);
        // Reloading the scene doesn't bring the checkpoint party back. It returns only after the
        // instant hit, within 8 s, together with the player being moved to door "c1".
        gm.inParty.Clear();
        GameManager.StartSceneTransition("cave", "");
        Engine.Step(3);
        Assert.Empty(gm.inParty);
        gm.playerInst.TakeHit(null, DamageType.Instant, false);
        Engine.Run(8);
        Assert.Equal(new[] { a, b }, gm.inParty);
        Assert.Equal(new Vector3(1, 0, 7), gm.playerInst.transform.position);
    }

    /// <summary>
    /// The body starts 5 m away and is moved into the zone after one step, so the trigger sees an
    /// entry. That first entry raises onTrigger once and deactivates the zone's GameObject, so
    /// leaving and re-entering adds nothing. A new trigger on the same "near" raises
    /// alreadyTriggered instead and deactivates itself at start.
    /// </summary>
    [Fact]
    public void LEVEL9_RememberedProximityTrigger()
    {
        Game();
        int on = 0, already = 0;
        AnyProximityTrigger Trigger() => Zone<AnyProximityTrigger>(Vector3.zero, t =>
        {
            t.switchVariable = "near";
            t.onTrigger.AddListener(() => on++);
            t.alreadyTriggered.AddListener(() => already++);
        });
        var trigger = Trigger();
        var body = Body(new Vector3(0, 0, 5));
        Engine.Step();
        body.transform.position = Vector3.zero;
        Engine.Step(3);
        Assert.Equal(1, on);
        Assert.False(trigger.gameObject.activeSelf);
        body.transform.position = new Vector3(0, 0, 5);
        Engine.Step(3);
        body.transform.position = Vector3.zero;
        Engine.Step(3);
        var reloaded = Trigger();
        Engine.Step();
        Assert.Equal((1, 1), (on, already));
        Assert.False(reloaded.gameObject.activeSelf);
    }

    /// <summary>
    /// Three parts register. The asserts pin only two things: the gate has not opened after U, F,
    /// F, U, F, and it has opened exactly once after two more Fulfill calls. That holds whether or
    /// not the first Unfulfill, made before any Fulfill, takes the count below zero. Opening also
    /// sets "$gate".
    /// </summary>
    [Fact]
    public void LEVEL10_AllOfNGate()
    {
        Game();
        int opened = 0;
        var gate = Make<MultiEventTrigger>(m => { m.switchVariable = "gate"; m.onFulfilled.AddListener(() => opened++); });
        for (int i = 0; i < 3; i++) gate.Register();
        gate.Unfulfill();
        gate.Fulfill();
        gate.Fulfill();
        gate.Unfulfill();
        gate.Fulfill();
        Assert.Equal(0, opened);
        gate.Fulfill();
        gate.Fulfill();
        Assert.Equal(1, opened);
        Assert.True(Var("$gate"));
    }

    /// <summary>
    /// Only non-trigger bodies press the plate: the trigger body placed on it first changes
    /// nothing. Two boxes give one press, one Fulfill that opens the gate, and the pressed
    /// material. Taking one box away keeps the plate pressed; only when the last body is gone does
    /// onRelease fire and the unpressed material return.
    /// </summary>
    [Fact]
    public void LEVEL11_PressurePlate()
    {
        var (up, down) = (new Material { name = "up" }, new Material { name = "down" });
        int opened = 0, pressed = 0, released = 0;
        var gate = Make<MultiEventTrigger>(m => m.onFulfilled.AddListener(() => opened++));
        PressurePlate Plate(Vector3 at, bool release, MultiEventTrigger trigger) => Zone<PressurePlate>(at, p =>
        {
            p.plate = Prefabs.Add<MeshRenderer>(p.transform, "Plate");
            (p.pressedMat, p.unpressedMat, p.canRelease, p.multiEventTrigger) = (down, up, release, trigger);
            p.localPressedPos = Vector3.down * .1f;
            p.onPress.AddListener(() => { pressed++; trigger?.Fulfill(); });
            p.onRelease.AddListener(() => released++);
        });
        var plate = Plate(Vector3.zero, true, gate);
        Body(Vector3.zero, trigger: true);
        Engine.Step(3);
        Assert.Equal(0, pressed);
        var (box1, box2) = (Body(Vector3.zero), Body(Vector3.zero));
        Engine.Step(3);
        Assert.Equal((1, 1, down), (pressed, opened, plate.plate.sharedMaterial));
        box1.transform.position = Vector3.right * 5;
        Engine.Step(3);
        Assert.Equal(0, released);
        // Destroying the last box, instead of moving it away, also counts as it leaving.
        Object.Destroy(box2.gameObject);
        Engine.Step(3);
        Assert.Equal((1, up), (released, plate.plate.sharedMaterial));

        // With canRelease false the plate stays down after its box leaves. Half a second later
        // released is still 1, and the plate sits at localPressedPos, .1 below.
        var held = Plate(Vector3.right * 10, false, null);
        var box3 = Body(Vector3.right * 10);
        Engine.Step(3);
        box3.transform.position = Vector3.right * 20;
        Engine.Run(.5f);
        Assert.Equal((2, 1, down), (pressed, released, held.plate.sharedMaterial));
        Assert.Equal(Vector3.down * .1f, held.plate.transform.localPosition);
    }

    /// <summary>
    /// Exactly one of the three events fires per build, as Single requires. "ANNA" matches "^A", so
    /// name event 0 wins every time. "BOB" matches nothing and falls to the two 50% events, and the
    /// same pick repeats for the same name and eventId 4.
    /// </summary>
    [Fact]
    public void LEVEL12_NameSeededExclusiveEvent()
    {
        var gm = Game();
        int Pick(string name)
        {
            gm.playerName = name;
            var fired = new List<int>();
            MutuallyExclusiveEvents.EventType Ev(int i, bool byName, bool byChance)
            {
                var e = new MutuallyExclusiveEvents.EventType { nameConditional = byName, nameCondition = "^A", chanceConditional = byChance, chance = .5f, unityEvent = new UnityEngine.Events.UnityEvent() };
                e.unityEvent.AddListener(() => fired.Add(i));
                return e;
            }
            Make<MutuallyExclusiveEvents>(m => (m.eventId, m.eventTypes) = (4, new[] { Ev(0, true, false), Ev(1, false, true), Ev(2, false, true) }));
            Engine.Step();
            return fired.Single();
        }
        Assert.Equal(0, Pick("ANNA"));
        Assert.Equal(0, Pick("ANNA"));
        int bob = Pick("BOB");
        Assert.InRange(bob, 1, 2);
        Assert.Equal(bob, Pick("BOB"));
    }

    /// <summary>
    /// With every condition true and chance 1, conditionMetEvent fires. With chance .5, two builds
    /// give the same answer, and with 0 conditionNotMetEvent fires. Each flip then breaks one
    /// condition: the name pattern, the "seen" bool, party membership or the quest objective. Each
    /// must alone give "not", and its undo must give "met" again.
    /// </summary>
    [Fact]
    public void LEVEL13_ConditionalEvent()
    {
        var gm = Game();
        var a = Profile("A");
        var quest = gm.sharedData.quests["q"] = Prefabs.Asset<Quest>("Q");
        var progress = new QuestProgress { questId = "q", currentObjective = 2 };
        gm.playerData.questLog.Add(progress);
        (gm.playerName, gm.inParty) = ("ANNA", new List<CharacterProfile> { a });
        gm.SetBool("seen", true);
        var (rule, chance) = ("^A", 1f);
        string Check()
        {
            var log = new List<string>();
            Make<ConditionalEvent>(c =>
            {
                (c.nameConditional, c.nameCondition, c.chanceConditional, c.chance, c.eventId) = (true, rule, true, chance, 1);
                c.variableConditions = new[] { new VariableConditional { variableName = "seen", isTrue = true } };
                c.charaConditions = new[] { new CharaConditional { rule = CharacterPresence.InParty, profile = a } };
                c.questConditions = new[] { new QuestState { quest = quest, objective = 2 } };
                c.conditionMetEvent.AddListener(() => log.Add("met"));
                c.conditionNotMetEvent.AddListener(() => log.Add("not"));
            });
            Engine.Step(2);
            return log.Single();
        }
        Assert.Equal("met", Check());
        chance = .5f;
        Assert.Equal(Check(), Check());
        chance = 0;
        Assert.Equal("not", Check());
        chance = 1;
        var flips = new (Action flip, Action back)[]
        {
            (() => rule = "^B", () => rule = "^A"),
            (() => gm.SetBool("seen", false), () => gm.SetBool("seen", true)),
            (() => gm.inParty.Clear(), () => gm.inParty.Add(a)),
            (() => progress.currentObjective = 1, () => progress.currentObjective = 2),
        };
        foreach (var (flip, back) in flips)
        {
            flip();
            Assert.Equal("not", Check());
            back();
            Assert.Equal("met", Check());
        }
    }

    /// <summary>
    /// The player and B standing on the spot are not enough, since A is required. Once A's NPC
    /// arrives, onTrigger fires once and the spot's collider is disabled.
    /// </summary>
    [Fact]
    public void LEVEL14_PartyArrivesAtASpot()
    {
        Game();
        var (a, b) = (Profile("A"), Profile("B"));
        int fired = 0;
        var spot = Zone<SimpleTriggerEvent>(Vector3.right * 10, s => { s.requiredCharacters = new[] { a }; s.onTrigger.AddListener(() => fired++); });
        var player = Spawn(Prefabs.Player(), Vector3.zero);
        var (na, nb) = (Spawn(Prefabs.Npc(a), Vector3.forward * 5), Spawn(Prefabs.Npc(b), Vector3.back * 5));
        Engine.Step();
        player.transform.position = nb.transform.position = spot.transform.position;
        Engine.Step(3);
        Assert.Equal(0, fired);
        na.transform.position = spot.transform.position;
        Engine.Step(3);
        Assert.Equal(1, fired);
        Assert.False(spot.GetComponent<Collider>().enabled);
    }

    /// <summary>
    /// Only the AutoStart that turned waitAFrame off fires in the first step, adding 10. The first
    /// one, left with its waitAFrame value, adds its 1 during the later steps.
    /// </summary>
    [Fact]
    public void LEVEL15_EventAtSceneStart()
    {
        int fired = 0;
        Make<AutoStart>(a => a.startEvent.AddListener(() => fired++));
        Make<AutoStart>(a => a.waitAFrame = false);
        Make<AutoStart>(a => { a.waitAFrame = false; a.startEvent.AddListener(() => fired += 10); });
        Engine.Step();
        Assert.Equal(10, fired);
        Engine.Step(3);
        Assert.Equal(11, fired);
    }

    /// <summary>
    /// The door with a trigger box and no requireInteraction shows no prompt; the one with
    /// requireInteraction shows one. Calling Interact on the walk-in door, with only the NPC in its
    /// zone, starts no transition. The player walking in does, and lands at the "west" door in
    /// town, (5,0,0).
    /// </summary>
    [Fact]
    public void LEVEL16_DoorToAnotherScene()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        data.playerCharacter = Prefabs.Player();
        Engine.RegisterScene("town", () => Make<Door>(d => d.doorName = "west").transform.position = new Vector3(5, 0, 0));
        var gm = Game(data);
        var walkIn = Zone<Door>(Vector3.zero, d => (d.destinationSceneName, d.destinationDoorName) = ("town", "west"));
        var door = Make<Door>(d =>
        {
            (d.destinationSceneName, d.destinationDoorName, d.requireInteraction) = ("town", "west", true);
            d.doorTransform = Prefabs.Child(d.transform, "Leaf").transform;
            d.openAud = d.gameObject.AddComponent<AudioSource>();
            d.openAud.clip = new AudioClip { name = "Creak" };
        });
        Object.DontDestroyOnLoad(door); // kept through the loads to watch it swing
        Assert.Equal((false, true), (walkIn.showPrompt, door.showPrompt));
        var npc = Spawn(Prefabs.Npc(), Vector3.zero);
        var player = Spawn(Prefabs.Player(), Vector3.back * 5);
        walkIn.Interact();
        Engine.Step(3);
        Assert.False(gm.transitioning);
        player.transform.position = Vector3.zero;
        Engine.Step(3);
        Assert.Equal("town", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(5, 0, 0), gm.playerInst.transform.position);

        // Interacting sets transitioning and plays the door's clip. By 1.1 s the leaf has swung to
        // 90° about y and transitioning is clear again.
        door.Interact();
        Assert.True(gm.transitioning && door.openAud.isPlaying);
        Engine.Run(1.1f);
        Assert.Equal(90, door.doorTransform.eulerAngles.y, 1);
        Assert.False(gm.transitioning);
    }

    /// <summary>
    /// Arriving in town through "west" with A in the party opens the leaf to 90° and activates the
    /// follow zone. The follower walking into the zone and out again turns the zone off, and the
    /// leaf closes within 1.1 s.
    /// </summary>
    [Fact]
    public void LEVEL17_PartyFollowsThroughTheDoor()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        data.playerCharacter = Prefabs.Player();
        var a = Profile("A");
        Door door = null;
        Engine.RegisterScene("town", () =>
        {
            door = Make<Door>(d =>
            {
                (d.doorName, d.destinationSceneName) = ("west", "home");
                d.doorTransform = Prefabs.Child(d.transform, "Leaf").transform;
                d.spawnTransform = Prefabs.Child(d.transform, "Spawn").transform;
                d.spawnTransform.localPosition = Vector3.back * 5;
                d.doorFollowZone = Prefabs.Add<DoorFollowZone>(d.transform, "Zone");
                d.doorFollowZone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                d.doorFollowZone.gameObject.SetActive(false);
            });
            Spawn(Prefabs.Npc(a), Vector3.right * 5);
        });
        Engine.RegisterScene("home", () => Make<Door>(d => { d.defaultDoor = true; d.doorTransform = d.transform; }));
        Engine.RegisterScene("hall", () => Make<Door>(d => (d.defaultDoor, d.doorFollowZone) = (true, Prefabs.Add<DoorFollowZone>(d.transform, "Zone"))));
        var gm = Game(data);
        gm.inParty.Add(a);
        GameManager.StartSceneTransition("town", "west");
        Engine.Step(3);
        var zone = door.doorFollowZone.gameObject;
        Assert.True(zone.activeSelf);
        Assert.Equal(90, Angle(door.doorTransform), 1);
        var follower = gm.partyInst.Single();
        follower.transform.position = Vector3.zero;
        Engine.Step(3);
        follower.transform.position = Vector3.right * 5;
        Engine.Step(3);
        Assert.False(zone.activeSelf);
        Engine.Run(1.1f);
        Assert.Equal(0, Angle(door.doorTransform), 1);

        // On the second arrival, moving the player onto the door's spot sends them on to home
        // within 5 steps. Home's default door uses its own transform as the leaf, and it is at
        // rest after arrival.
        GameManager.StartSceneTransition("town", "west");
        Engine.Step(3);
        gm.playerInst.transform.position = Vector3.zero;
        Engine.Step(5);
        Assert.Equal("home", SceneManager.GetActiveScene().name);
        Assert.Equal(0, Angle(Object.FindFirstObjectByType<Door>().doorTransform));
        GameManager.StartSceneTransition("hall", ""); // a zone but nothing to swing
        Engine.Step(3);
        Assert.True(gm.playerInst != null && !gm.transitioning);
    }

    /// <summary>
    /// Patterns are matched against the player name, and a match sets the scene. "ANNA" fails "^Z"
    /// but contains "A", giving "a". "BOB" matches neither and keeps "town".
    /// </summary>
    [Fact]
    public void LEVEL18_DoorDestinationByName()
    {
        var gm = Game();
        Door Changed(string name)
        {
            gm.playerName = name;
            var door = Make<Door>(d => d.destinationSceneName = "town");
            Make<DoorChanger>(c =>
            {
                c.door = door;
                c.conditions = new[] { new DoorChanger.DoorNameConditions { pattern = "^Z", scene = "zoo" }, new DoorChanger.DoorNameConditions { pattern = "A", scene = "a" } };
            });
            Engine.Step();
            return door;
        }
        Assert.Equal("a", Changed("ANNA").destinationSceneName);
        Assert.Equal("town", Changed("BOB").destinationSceneName);
    }

    // A chest whose opened state is kept by a VariableSwitch that force-opens it at load.
    static ChestInteractionTrigger Chest(string variable, Action<ChestInteractionTrigger> fill) => Zone<ChestInteractionTrigger>(Vector3.zero, c =>
    {
        c.lid = Prefabs.Child(c.transform, "Lid").transform;
        c.itemSpawnPos = c.transform;
        c.visualEffect = Prefabs.Add<VisualEffect>(c.transform, "Sparkle");
        // The switch is added before fill, and its onSwitched calls ForceOpen. A chest whose
        // variable is already true therefore opens itself when the switch starts.
        var s = c.gameObject.AddComponent<VariableSwitch>();
        s.switchVariable = variable;
        s.onSwitched.AddListener(c.ForceOpen);
        c.persistentSwitch = s;
        fill(c);
    });

    /// <summary>
    /// The player stands .8 m in front of the chest, inside its trigger box, so the Interact input
    /// reaches it. With no inventory room the chest stays closed, enabled and unrecorded, afterOpen
    /// doesn't run, and nothing blocks.
    /// </summary>
    [Fact]
    public void LEVEL19_TreasureChest()
    {
        var gm = Game();
        // Dialogue lines go to the Lines view, so the chest's message can be read back.
        var view = Make<Lines>();
        gm.dialogueRunner.SetDialogueViews(new DialogueViewBase[] { view });
        var sword = Prefabs.Asset<Item>("Sword");
        (sword.itemName, sword.worldSpaceItem) = ("Sword", Engine.MakeAsset(new GameObject("Sword Model")));
        int after = 0;
        var chest = Chest("chest1", c => { c.item = sword; c.afterOpen.AddListener(() => after++); });
        var lid = chest.lid;
        Spawn(Prefabs.Player(), Vector3.back * .8f);
        Engine.Step(3);
        gm.playerData.inventorySize = 0; // refused: the chest closes and stays
        InputAction.Press("Gameplay/Interact");
        InputAction.Release("Gameplay/Interact");
        Engine.Run(3);
        Assert.True(chest != null && chest.enabled && !Var("$chest1") && after == 0 && !gm.GetBlock());
        Assert.Equal(0, Angle(lid), 1);
        (gm.playerData.inventorySize, view.said) = (1, new List<string>());
        InputAction.Press("Gameplay/Interact");
        InputAction.Release("Gameplay/Interact");
        // As soon as the chest accepts, the item text is stored in "$newItem" with its article,
        // and the game blocks.
        Assert.True(gm.dialogueRunner.VariableStorage.TryGetValue("$newItem", out string got) && got == "a Sword");
        Assert.True(gm.GetBlock());
        var item = gm.activeItem;
        // The lid is at 90° by .55 s, and the spawned item has risen to about y 3 by 1.45 s. The
        // next Interact press moves the dialogue on.
        Engine.Run(.55f);
        Assert.Equal(90, Angle(lid), 1);
        Engine.Run(.9f);
        Assert.InRange(item.transform.position.y, 2.9f, 3);
        InputAction.Press("Gameplay/Interact");
        InputAction.Release("Gameplay/Interact");
        // After the line is shown, the sword is in the inventory, "$chest1" is set, afterOpen has
        // run once and the block is lifted. The chest and the item are destroyed, which Unity's ==
        // null reports as null.
        Engine.Run(1);
        Assert.Equal(new[] { "You got a Sword!" }, view.said);
        Assert.Equal(sword, gm.playerData.inventory.Single().item);
        Assert.True(Var("$chest1") && after == 1 && !gm.GetBlock());
        Assert.True(chest == null && item == null);
    }

    /// <summary>
    /// The coins are not paid one second in, only by two seconds. A coin line is said instead of an
    /// item line, and nothing enters the inventory.
    /// </summary>
    [Fact]
    public void AMoneyChestPaysOnceAfterItsCutscene()
    {
        var gm = Game();
        var view = Make<Lines>();
        gm.dialogueRunner.SetDialogueViews(new DialogueViewBase[] { view });
        var chest = Chest("chest2", c => (c.money, c.moneyAmount) = (true, 5));
        Engine.Step();
        chest.Interact();
        Engine.Run(1);
        Assert.Equal(0, gm.money);
        Engine.Run(1);
        Assert.Equal(5, gm.money);
        Assert.Equal(new[] { "You found 5 coins!" }, view.said);
        Assert.Empty(gm.playerData.inventory);
    }

    /// <summary>
    /// "chest1" is already true, so at start the switch force-opens the chest: the lid turns to 90°
    /// and the component is destroyed. After the direct ForceOpen call, onForcedOpen has been
    /// counted once in all, and the lid stays at 90°.
    /// </summary>
    [Fact]
    public void LEVEL20_ChestAlreadyOpened()
    {
        var gm = Game();
        gm.SetBool("chest1", true);
        int forced = 0;
        var chest = Chest("chest1", c => c.onForcedOpen.AddListener(() => forced++));
        var lid = chest.lid;
        Engine.Step();
        Assert.Equal(90, Angle(lid), 1);
        Assert.True(chest == null);
        chest.ForceOpen();
        Assert.Equal(1, forced);
        Assert.Equal(90, Angle(lid), 1);
    }

    /// <summary>
    /// Interact on the disabled trigger does nothing. Enabled and with standPosition set, it first
    /// walks the player to Stand and turns them toward Look, straight along +z. Only then, between
    /// 1 and 2.1 s, does it raise onInteract. The trigger with no stand position raises at once.
    /// </summary>
    [Fact]
    public void LEVEL21_ScriptedInteractable()
    {
        Game();
        var player = Spawn(Prefabs.Player(), Vector3.zero);
        var (stand, look) = (new GameObject("Stand").transform, new GameObject("Look").transform);
        (stand.position, look.position) = (new Vector3(2, 0, 0), new Vector3(2, 0, 5));
        int fired = 0;
        var walk = Make<EventInteractionTrigger>(e => { (e.standPosition, e.lookPos) = (stand, look); e.onInteract.AddListener(() => fired++); });
        var plain = Make<EventInteractionTrigger>(e => e.onInteract.AddListener(() => fired += 10));
        Engine.Step();
        walk.enabled = false;
        walk.Interact();
        walk.enabled = true;
        walk.Interact();
        Engine.Run(1);
        Assert.Equal(0, fired);
        Engine.Run(1.1f);
        Assert.Equal(0, Vector3.Distance(stand.position, player.transform.position), 3);
        Assert.Equal(0, Vector3.Angle(Vector3.forward, player.transform.forward), 1);
        Assert.Equal(1, fired);
        plain.Interact();
        Assert.Equal(11, fired);
    }

    /// <summary>
    /// The NPC at the coin doesn't collect it, and the coin moves off y 1 meanwhile. When the
    /// player reaches it, the coin and its rotator are disabled, "$g1" is set through pSwitch, and
    /// the coin is parented to the main camera. A second later it is destroyed, and the money is 1,
    /// also stored as the Yarn float "$money".
    /// </summary>
    [Fact]
    public void LEVEL22_CollectAGCoin()
    {
        var gm = Game();
        for (int i = 1; i <= 3; i++) gm.sharedData.audioClips["coin_" + i] = new AudioClip { name = "coin_" + i };
        var sw = Make<VariableSwitch>(s => s.switchVariable = "g1");
        var coin = Zone<MoneyG>(new Vector3(0, 1, 3), g => { (g.maxBounce, g.pSwitch) = (.5f, sw); g.rotator = g.gameObject.AddComponent<Rotator>(); });
        Spawn(Prefabs.Npc(), new Vector3(0, 0, 3));
        var player = Spawn(Prefabs.Player(), Vector3.back * 5);
        Engine.Run(.3f);
        Assert.NotEqual(1, coin.transform.position.y);
        Assert.True(coin.enabled);
        player.transform.position = new Vector3(0, 0, 3);
        Engine.Step(3);
        Assert.False(coin.enabled || coin.rotator.enabled);
        Assert.True(Var("$g1"));
        Assert.Same(Camera.main.transform, coin.transform.parent);
        Engine.Run(1);
        Assert.True(coin == null);
        Assert.Equal(1, gm.money);
        Assert.True(gm.dialogueRunner.VariableStorage.TryGetValue("$money", out float m) && m == 1);
        // The money UI is at full alpha after the pickup and has faded to 0 after 2.6 s more.
        Assert.Equal(1, gm.ui.moneyUI.alpha);
        Engine.Run(2.6f);
        Assert.Equal(0, gm.ui.moneyUI.alpha);
    }

    /// <summary>
    /// An 11×11 maze gives one child per cell, 121 in all, wall or floor. Each option has chance 1.
    /// The same seed gives the same floor set. A breadth-first walk over the four neighbours from
    /// (0,0) must reach (10,10) and every floor cell, so the floors form one connected path
    /// network.
    /// </summary>
    [Fact]
    public void LEVEL23_SeededMaze()
    {
        Game().playerName = "ANNA";
        var (wall, floor) = (Engine.MakeAsset(new GameObject("Wall")), Engine.MakeAsset(new GameObject("Floor")));
        HashSet<Vector2Int> Floors()
        {
            var maze = Make<Maze>(m =>
            {
                (m.size, m.seed) = (new Vector2Int(11, 11), 7);
                m.obstacleOptions = new[] { new MazeOption { prefab = wall, chance = 1 } };
                m.walkableObstacles = new[] { new MazeOption { prefab = floor, chance = 1 } };
            });
            // Enumerating a Transform yields only its direct children, which are the tiles.
            var tiles = maze.transform.Cast<Transform>().ToList();
            Assert.Equal(121, tiles.Count);
            // Floors are picked by name prefix and keyed by their integer local x and z.
            return tiles.Where(t => t.name.StartsWith("Floor")).Select(t => new Vector2Int((int)t.localPosition.x, (int)t.localPosition.z)).ToHashSet();
        }
        var open = Floors();
        Assert.True(open.SetEquals(Floors()));
        var reached = new HashSet<Vector2Int> { new Vector2Int(0, 0) };
        var todo = new Queue<Vector2Int>(reached);
        while (todo.Count > 0)
        {
            var c = todo.Dequeue();
            foreach (var d in new[] { Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left })
                if (open.Contains(c + d) && reached.Add(c + d)) todo.Enqueue(c + d);
        }
        Assert.Contains(new Vector2Int(10, 10), reached);
        Assert.Equal(open.Count, reached.Count);
    }

    /// <summary>
    /// The area is centred at (10,1,0) with size (4,0,4). Each rock therefore lands within 2 of the
    /// centre on x and z, at y 1. The three spots are distinct, and a second run with the same name
    /// and eventId 2 repeats them exactly.
    /// </summary>
    [Fact]
    public void LEVEL24_NameSeededPlacement()
    {
        Game().playerName = "ANNA";
        var objects = Enumerable.Range(0, 3).Select(i => new GameObject("Rock " + i)).ToArray();
        Vector3[] Place()
        {
            Make<RandomizeInArea>(r => { r.transform.position = new Vector3(10, 1, 0); (r.eventId, r.size, r.objectsToPlace) = (2, new Vector3(4, 0, 4), objects); });
            Engine.Step();
            return objects.Select(o => o.transform.position).ToArray();
        }
        var first = Place();
        Assert.All(first, p => Assert.True(Math.Abs(p.x - 10) <= 2 && p.y == 1 && Math.Abs(p.z) <= 2));
        Assert.Equal(3, first.Distinct().Count());
        Assert.Equal(first, Place());
    }

    /// <summary>
    /// The mesh and material come from the option lists. Building one for "BOB" in between doesn't
    /// change what "ANNA" gets, so the pick depends on the name, not on earlier draws.
    /// </summary>
    [Fact]
    public void LEVEL25_NameSeededTriangleLook()
    {
        var gm = Game();
        var meshes = Enumerable.Range(0, 3).Select(i => new Mesh { name = "m" + i }).ToArray();
        var mats = Enumerable.Range(0, 3).Select(i => new Material { name = "t" + i }).ToArray();
        (Mesh, Material) Look(string name)
        {
            gm.playerName = name;
            var t = Make<TriangleItem>(i =>
            {
                (i.meshOptions, i.matOptions) = (meshes, mats);
                (i.meshFilter, i.meshRenderer) = (i.gameObject.AddComponent<MeshFilter>(), i.gameObject.AddComponent<MeshRenderer>());
            });
            Engine.Step();
            return (t.meshFilter.sharedMesh, t.meshRenderer.sharedMaterial);
        }
        var anna = Look("ANNA");
        Assert.Contains(anna.Item1, meshes);
        Assert.Contains(anna.Item2, mats);
        Look("BOB");
        Assert.Equal(anna, Look("ANNA"));
    }

    /// <summary>
    /// The shelf is built from quads: each has 4 vertices, 6 indices and one uv per vertex, so the
    /// index count is vertexCount × 3 / 2. Random.InitState(3) before each Generate makes the
    /// builds comparable. Gap chance 1 still leaves 8 quads (32 vertices), and .5 lands strictly
    /// between that and the gapless shelf.
    /// </summary>
    [Fact]
    public void LEVEL26_ProceduralBookshelf()
    {
        Mesh Shelf(float gap)
        {
            var shelf = Make<RandomBookshelf>(b =>
            {
                b.shelfStartPositions = new[] { b.transform };
                b.uvs = Enum.GetValues<BookshelfSide>().Select(s => new BookshelfUv { side = s, TopRight = Vector2.one }).ToArray();
                (b.meshFilter, b.gapChance) = (b.gameObject.AddComponent<MeshFilter>(), gap);
            });
            Random.InitState(3);
            shelf.Generate();
            return shelf.meshFilter.sharedMesh;
        }
        var full = Shelf(0);
        Assert.Equal(0, full.vertexCount % 4);
        Assert.Equal(full.vertexCount * 3 / 2, full.triangles.Length);
        Assert.Equal(full.vertexCount, full.uv.Length);
        Assert.InRange(Shelf(.5f).vertexCount, 8 * 4 + 1, full.vertexCount - 1);
        Assert.Equal(8 * 4, Shelf(1).vertexCount);
    }

    /// <summary>
    /// Closing drives _Threshold to 0 within 1.5 s. Opening sets doingSpecialAction at once and
    /// brings _Threshold to .84 by 1 s. The flag holds past that point and is clear by 1.5 s.
    /// </summary>
    [Fact]
    public void LEVEL27_PortalOpensAndCloses()
    {
        var gm = Game();
        var plane = Make<MeshRenderer>(r => r.sharedMaterial = new Material());
        var portal = Make<ScreenSpacePortal>(p => p.otherRoomPlane = plane);
        portal.ClosePortal();
        Engine.Run(1.5f);
        Assert.Equal(0, plane.material.GetFloat("_Threshold"));
        portal.OpenPortal();
        Assert.True(gm.doingSpecialAction);
        Engine.Run(1);
        Assert.Equal(.84f, plane.material.GetFloat("_Threshold"), 3);
        Assert.True(gm.doingSpecialAction);
        Engine.Run(.5f);
        Assert.False(gm.doingSpecialAction);
    }

    /// <summary>
    /// The feature is found by name in the renderer data: "square" matches nothing and leaves it
    /// off, and "circle" turns it on. Each step the pass material's _Center is set to the player's
    /// viewport position from the Cinemachine output camera. Moving the player to x 3 puts that
    /// position right of centre, x &gt; .5. Destroying the controller turns the feature off.
    /// </summary>
    [Fact]
    public void LEVEL28_SpotlightCircleOnThePlayer()
    {
        var gm = Game();
        var circle = Prefabs.Asset<FullScreenPassRendererFeature>("circle");
        circle.passMaterial = new Material();
        circle.SetActive(false);
        var data = Prefabs.Asset<UniversalRendererData>("Renderer");
        data.rendererFeatures.Add(circle);
        var player = Spawn(Prefabs.Player(), new Vector3(0, 0, 10));
        CircleMaskController Mask(string feature) => Make<CircleMaskController>(c => { Prefabs.Set(c, "rendererData", data); Prefabs.Set(c, "featureName", feature); });
        Mask("square");
        Engine.Step();
        Assert.False(circle.isActive);
        var mask = Mask("circle");
        Engine.Step(2);
        Assert.True(circle.isActive);
        var cam = gm.cineBrain.OutputCamera;
        Assert.Equal((Vector4)cam.WorldToViewportPoint(player.transform.position), circle.passMaterial.GetVector("_Center"));
        player.transform.position = new Vector3(3, 0, 10);
        Engine.Step();
        Assert.Equal((Vector4)cam.WorldToViewportPoint(player.transform.position), circle.passMaterial.GetVector("_Center"));
        Assert.True(circle.passMaterial.GetVector("_Center").x > .5f);
        Object.Destroy(mask);
        Engine.Step();
        Assert.False(circle.isActive);
    }

    /// <summary>
    /// ToState(0) tweens intensity and x rotation over transitionTime 1 s. doingSpecialAction holds
    /// until the tween ends, between .9 and 1.1 s.
    /// </summary>
    [Fact]
    public void LEVEL29_SunStates()
    {
        var gm = Game();
        var sun = Make<SunController>(s =>
        {
            s.dirLight = s.gameObject.AddComponent<Light>();
            s.sunStates = new[] { new SunState { intensity = .3f, rotation = new Vector3(10, 0, 0), transitionTime = 1 } };
        });
        sun.ToState(0);
        Engine.Run(.9f);
        Assert.True(gm.doingSpecialAction);
        Engine.Run(.2f);
        Assert.False(gm.doingSpecialAction);
        Assert.Equal(.3f, sun.dirLight.intensity, 3);
        Assert.Equal(10, sun.transform.eulerAngles.x, 1);
    }

    /// <summary>
    /// A second ToState halfway through restarts the intensity tween. .6 s later the light is still
    /// above .31, and it reaches .3 about 1 s after the second call.
    /// </summary>
    [Fact]
    public void ASunReCalledMidWayRestartsItsTweens()
    {
        var gm = Game();
        var sun = Make<SunController>(s =>
        {
            s.dirLight = s.gameObject.AddComponent<Light>();
            s.sunStates = new[] { new SunState { intensity = .3f, transitionTime = 1 } };
        });
        sun.ToState(0);
        Engine.Run(.5f);
        sun.ToState(0);
        Engine.Run(.6f);
        Assert.False(gm.doingSpecialAction);
        Assert.True(sun.dirLight.intensity > .31f);
        Engine.Run(.5f);
        Assert.Equal(.3f, sun.dirLight.intensity, 3);
    }

    /// <summary>
    /// With the renderer data set into the asset's private list, DisableRenderFeature searches it
    /// for a feature of the given type. With none it returns null; otherwise it returns that
    /// feature, now inactive.
    /// </summary>
    [Fact]
    public void LEVEL30_TurnOffARenderFeature()
    {
        var asset = Prefabs.Asset<UniversalRenderPipelineAsset>("URP");
        var data = Prefabs.Asset<UniversalRendererData>("Renderer");
        Prefabs.Set(asset, "m_RendererDataList", new ScriptableRendererData[] { data });
        Assert.Null(asset.DisableRenderFeature<FullScreenPassRendererFeature>());
        var feature = Prefabs.Asset<FullScreenPassRendererFeature>("Pass");
        data.rendererFeatures.Add(feature);
        Assert.Same(feature, asset.DisableRenderFeature<FullScreenPassRendererFeature>());
        Assert.False(feature.isActive);
    }

    /// <summary>
    /// The new camera sits at the origin looking along +z. The object in front keeps renderLayer 0,
    /// and the one behind is put on cullLayer 9. After the seen object is moved behind the camera,
    /// it still reads 0 one step later.
    /// </summary>
    [Fact]
    public void LEVEL31_CullingLayerSwitch()
    {
        var cam = Make<Camera>();
        VisualizeCulling Cull(Vector3 at) => Make<VisualizeCulling>(v =>
        {
            v.transform.position = at;
            v.gameObject.AddComponent<MeshRenderer>();
            (v.mainCam, v.renderLayer, v.cullLayer) = (cam, 0, 9);
        });
        var (seen, hidden) = (Cull(Vector3.forward * 10), Cull(Vector3.back * 10));
        Engine.Step();
        Assert.Equal((0, 9), (seen.gameObject.layer, hidden.gameObject.layer));
        seen.transform.position = Vector3.back * 10;
        Engine.Step();
        Assert.Equal(0, seen.gameObject.layer);
    }
}
