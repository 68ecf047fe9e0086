/*
 * Exercises the computer desk and its windows, the forum chat, the Doomba mini-game, fish spawning
 * and fishing, and the town props, each on objects wired by hand in Make callbacks. The Computer
 * helper starts a game and a player first, because sitting down and getting up switch the game's
 * own event system, UI and player block. Most tests advance whole frames and then read component
 * state. Waits such as a step after closing a window give Unity's end-of-frame destruction time to
 * finish before anything is counted. Fish and cars are counted with FindObjectsByType, which
 * returns instantiated copies in the scene.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The in-game computer and its mini-games, fish, and the world props: traffic, clock, spinners and walkers.
public class PcWorldTests : EngineTest
{
    // A computer beside the running game and its player, with its own camera, event system and virtual mouse.
    static ComputerSystem Computer()
    {
        Game();
        Object.Instantiate(Prefabs.Player());
        var pc = Make<ComputerSystem>(c =>
        {
            c.windowHolder = (RectTransform)Prefabs.Child(c.transform, "Windows", true).transform;
            c.virtualCamera = Prefabs.Add<CinemachineVirtualCamera>(c.transform, "PC Camera");
            // Priority starts at 0 so both Activate's raise to 10 and the drop back on leaving can
            // be seen.
            c.virtualCamera.Priority = 0;
            c.eventSystem = Prefabs.Add<EventSystem>(c.transform, "PC Events");
            c.customMouse = Prefabs.Add<CustomVirtualMouseInput>(c.transform, "Mouse");
            // The virtual mouse starts disabled; Activate is expected to enable it.
            c.customMouse.enabled = false;
        });
        // One step lets the game, player and computer start up before a test calls Activate.
        Engine.Step(1);
        return pc;
    }

    // A prefab asset holding T (no lifecycle runs until it is instantiated).
    static T Prefab<T>(string name, bool ui = false) where T : Component
        => Engine.MakeAsset(ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name)).AddComponent<T>();
    static TMP_Text Text(Component parent, string name) => Prefabs.Add<TextMeshProUGUI>(parent.transform, name, true);

    [Fact]
    public void PC1_SitAtTheComputer()
    {
        var pc = Computer();
        var gm = GameManager.instance;
        // Deactivate runs before Activate so the checks below see what Activate itself changes.
        pc.Deactivate(default);
        pc.Activate();
        Assert.Equal(10, pc.virtualCamera.Priority);
        Assert.True(!gm.eventSystem.enabled && pc.eventSystem.enabled && pc.customMouse.enabled);
        Assert.True(gm.playerInst.GetBlock() && !gm.ui.gameObject.activeSelf);

        // Menu leaves the computer: the camera drops back, input returns to the game, and the same
        // press must not also open the pause menu.
        InputAction.Press("Gameplay/Menu");
        Assert.Equal(0, pc.virtualCamera.Priority);
        Assert.True(gm.eventSystem.enabled && !pc.eventSystem.enabled);
        Assert.True(!gm.playerInst.GetBlock() && gm.ui.gameObject.activeSelf && !gm.ui.menus.IsOpen());
    }

    [Fact]
    public void PC2_OpenAndCloseWindows()
    {
        var pc = Computer();
        // Each opener holds a DragWindow prefab asset and a button; the clones under windowHolder
        // come from clicking it.
        Button Opener(string window) => Make<WindowOpener>(o =>
        {
            o.computerSystem = pc;
            o.window = Prefab<DragWindow>(window, true);
            o.button = o.gameObject.AddComponent<Button>();
        }).button;
        Button notes = Opener("Notes"), chat = Opener("Chat");
        Engine.Step(1);
        pc.Activate();
        pc.eventSystem.Click(notes.gameObject);
        pc.eventSystem.Click(chat.gameObject);
        // Clicking Notes again leaves only two windows with Notes last in sibling order, so an
        // open window is moved to the front instead of duplicated.
        pc.eventSystem.Click(notes.gameObject);
        var open = pc.windowHolder.GetComponentsInChildren<DragWindow>();
        Assert.Equal(new[] { "Chat(Clone)", "Notes(Clone)" }, open.Select(w => w.name));
        var p = ((RectTransform)open[1].transform).anchoredPosition;
        Assert.True(p != Vector2.zero && System.Math.Abs(p.x) <= 200 && System.Math.Abs(p.y) <= 100);

        // Exit destroys the window, and Unity removes destroyed objects at the end of the frame,
        // hence the step before counting.
        open[1].Exit();
        Engine.Step(1);
        Assert.Single(pc.windowHolder.GetComponentsInChildren<DragWindow>());
        // Notes opens afresh once its window has been closed.
        pc.eventSystem.Click(notes.gameObject);
        Assert.Equal(2, pc.windowHolder.childCount);
    }

    [Fact]
    public void PC3_DragAWindow()
    {
        // The mouse gets a 960×540 screen; under it a header drag of (10,5) moves the window by
        // twice that, to (20,10).
        Make<CustomVirtualMouseInput>(m => m.screenSize = new Vector2(960, 540));
        var window = Prefabs.Add<DragWindow>(null, "Notes", true);
        var header = Prefabs.Add<DragWindowHeader>(window.transform, "Header", true);
        header.window = window;
        header.OnDrag(new PointerEventData(null) { delta = new Vector2(10, 5) });
        Assert.Equal(new Vector2(20, 10), ((RectTransform)window.transform).anchoredPosition);
    }

    /// <summary>
    /// Builds a thread whose poster and reply senders are indexes into ChatData.chatProfiles cast
    /// to ChatParticipant: in PC4, 0 shows as "Mod" and 1 as "Fan".
    /// </summary>
    static ChatThread Thread(string title, int op, params (int who, string text)[] replies)
    {
        var t = Prefabs.Asset<ChatThread>(title);
        (t.title, t.op, t.originalMessage) = (title, (ChatParticipant)op, title + " post");
        t.messages = replies.Select(r => new ChatMessage { sender = (ChatParticipant)r.who, content = r.text }).ToList();
        return t;
    }

    [Fact]
    public void PC4_ForumThreads()
    {
        var data = Prefabs.Asset<ChatData>("Forum");
        data.chatProfiles = new[] { new ChatProfile { displayName = "Mod", username = "m0d" }, new ChatProfile { displayName = "Fan", username = "f4n" } };
        data.chatThreads = new[] { Thread("Rules", 0, (1, "ok"), (0, "good")), Thread("Hello", 1, (0, "hi")) };
        var btn = Prefab<ThreadBtn>("Thread", true);
        btn.label = Text(btn, "Label");
        btn.btn = btn.gameObject.AddComponent<Button>();
        var reply = Prefab<ReplyDisplay>("Reply", true);
        (reply.nameBox, reply.content) = (Text(reply, "Name"), Text(reply, "Content"));
        var chat = Make<ChatWindow>(w =>
        {
            (w.chatData, w.threadBtnPrefab, w.replyPrefab) = (data, btn, reply);
            w.threadList = (RectTransform)Prefabs.Child(w.transform, "Threads", true).transform;
            w.replySection = (RectTransform)Prefabs.Child(w.transform, "Replies", true).transform;
            (w.title, w.description, w.senderName) = (Text(w, "Title"), Text(w, "Post"), Text(w, "OP"));
        });
        var events = Make<EventSystem>();
        // Replies lists each reply as display name and text, e.g. "Fan:ok" for participant 1, so
        // the window shows display names, not usernames.
        string Replies() => string.Join(",", chat.replySection.GetComponentsInChildren<ReplyDisplay>().Select(r => r.nameBox.text + ":" + r.content.text));

        // Thread buttons are built from chatData when the window starts, in chatThreads order.
        var buttons = chat.threadList.GetComponentsInChildren<ThreadBtn>();
        Assert.Equal(new[] { "Rules", "Hello" }, buttons.Select(b => b.label.text));
        // Clicking a thread fills the title, post and original poster and lists its replies in
        // order.
        events.Click(buttons[0].gameObject);
        Assert.Equal(("Rules", "Rules post", "Mod"), (chat.title.text, chat.description.text, chat.senderName.text));
        Assert.Equal("Fan:ok,Mod:good", Replies());
        events.Click(buttons[1].gameObject);
        // The step lets the previous thread's replies, destroyed on switching, leave before
        // Replies reads them.
        Engine.Step(1);
        Assert.Equal(("Hello", "Fan", "Mod:hi"), (chat.title.text, chat.senderName.text, Replies()));
    }

    static DoombaQuestCharaController Doomba() => Make<DoombaQuestCharaController>(c =>
    {
        c.rb = c.gameObject.AddComponent<Rigidbody2D>();
        c.anim = c.gameObject.AddComponent<Animator>();
    });

    [Fact]
    public void PC5_DoombaGameMoveAndJump()
    {
        var d = Doomba();
        // Holding right for two steps sets x velocity to 5 and the moving flag; Interact then adds
        // 5 to y velocity on the press itself.
        InputAction.SetValue("Gameplay/Movement", Vector2.right);
        Engine.Step(2);
        Assert.Equal(5, d.rb.linearVelocity.x);
        Assert.True(d.anim.GetBool("moving"));
        float y = d.rb.linearVelocityY;
        InputAction.Press("Gameplay/Interact");
        Assert.Equal(y + 5, d.rb.linearVelocityY);

        // Releasing the stick zeroes x velocity and clears moving.
        InputAction.SetValue("Gameplay/Movement", Vector2.zero);
        Engine.Step(2);
        Assert.Equal(0, d.rb.linearVelocity.x);
        Assert.False(d.anim.GetBool("moving"));
    }

    [Fact]
    public void PC6_DoombaGameUseTheComputer()
    {
        // The quest camera starts at Unity's default orthographic size of 5; QuickAction1 raises
        // the computer camera to 10 and eases the quest camera to size 1 at goalPos over about one
        // second.
        var quest = Make<DoombaQuest>(q =>
        {
            q.cam = Prefabs.Add<Camera>(q.transform, "Camera");
            q.mainCam = Prefabs.Add<CinemachineVirtualCamera>(q.transform, "Computer Camera");
            q.mainCam.Priority = 0;
            q.goalPos = new Vector3(1, 2, -3);
        });
        Doomba().doombaQuest = quest;
        InputAction.Press("Gameplay/QuickAction1");
        Assert.Equal(10, quest.mainCam.Priority);
        Engine.Run(0.5f);
        Assert.InRange(quest.cam.orthographicSize, 1.01f, 4.99f);
        Engine.Run(0.5f);
        Assert.Equal((1f, new Vector3(1, 2, -3)), (quest.cam.orthographicSize, quest.cam.transform.position));
    }

    static Fish FishPrefab(float speed = 0, float lifetime = 5)
    {
        // Speed 0 keeps spawned fish in place, and lifetime 5 keeps them alive while Waves reads
        // their spawn scale.
        var f = Prefab<Fish>("Fish");
        f.gameObject.AddComponent<SpriteRenderer>();
        (f.speed, f.lifetime) = (speed, lifetime);
        return f;
    }

    static Fish[] Fishes() => Object.FindObjectsByType<Fish>(FindObjectsSortMode.None);

    // Runs the spawner for `seconds` and gives its waves: each the spawn times and scales of its fish.
    static List<List<(float at, float scale)>> Waves(float seconds, params Fish[] old)
    {
        var seen = new HashSet<Fish>(old);
        var waves = new List<List<(float, float)>>();
        float last = -9;
        // Runs seconds × 60 single steps; seen.Add both skips fish already counted, including the
        // old ones passed in, and records new ones.
        for (int i = 0; i < seconds * 60; i++)
        {
            Engine.Step(1);
            foreach (var f in Fishes().Where(seen.Add))
            {
                // A fish spawned more than 0.9 s after the previous one opens a new wave; last
                // starts at -9 so the first fish always does.
                if (Time.time - last > 0.9f) waves.Add(new List<(float, float)>());
                waves.Last().Add((last = Time.time, f.transform.localScale.x));
            }
        }
        return waves;
    }

    [Fact]
    public void PC7_FishWaves()
    {
        var spawn = Make<FishSpawn>(s => s.fishpref = FishPrefab());
        // The spawner's object is inactive when StartSpawning is called, and waves are still
        // expected.
        spawn.gameObject.SetActive(false);
        spawn.StartSpawning();
        var waves = Waves(29);
        var sizes = waves.Select(w => w.Count).ToList();
        // Over 29 s every wave has one of the sizes 6, 5, 10, 4 or 8, all five occur, and no wave
        // repeats the size of the one before it.
        Assert.All(sizes, n => Assert.Contains(n, new[] { 6, 5, 10, 4, 8 }));
        Assert.Equal(5, sizes.Distinct().Count());
        Assert.All(sizes.Skip(1).Select((n, i) => (n, sizes[i])), p => Assert.NotEqual(p.Item2, p.n));
        var all = waves.SelectMany(w => w).ToList();
        // Scale follows elapsed time: 0.2 before 10 s, 0.4 before 20 s, 0.75 after; the Contains
        // check makes sure the middle band was reached.
        Assert.All(all, f => Assert.Equal(f.at < 10 ? .2f : f.at < 20 ? .4f : .75f, f.scale));
        Assert.Contains(all, f => f.scale == .4f);

        // After CatchFish, three more seconds bring no fish beyond those already present.
        spawn.CatchFish();
        Assert.Empty(Waves(3, Fishes()));
    }

    [Fact]
    public void StartingTheFishTwiceRestartsTheWavesAndTheSizes()
    {
        var spawn = Make<FishSpawn>(s => s.fishpref = FishPrefab());
        spawn.StartSpawning();
        // After 11 s the fish are in the 0.4 band; a second StartSpawning must reset both the wave
        // timing and the size to 0.2, and the earlier fish are left out of the count.
        Engine.Run(11);
        var old = Fishes();
        spawn.StartSpawning();
        var waves = Waves(4, old);
        Assert.All(waves.SelectMany(w => w), f => Assert.Equal(.2f, f.scale));
        // Every wave but the last, which may still be filling, holds fish, and 4 s hold at most
        // four waves.
        Assert.True(waves.Take(waves.Count - 1).All(w => w.Count > 0) && waves.Count <= 4);
    }

    [Fact]
    public void PC8_FishSwimAndBite()
    {
        // Three copies moving 1 unit a second with a 2 s lifetime: free swims on, caught circles
        // the bobber, and late is caught while fading.
        var prefab = FishPrefab(speed: 1, lifetime: 2);
        var free = Object.Instantiate(prefab);
        var caught = Object.Instantiate(prefab, new Vector3(0, 0, 5), Quaternion.identity);
        var late = Object.Instantiate(prefab);
        var bobber = new GameObject("Bobber").transform;
        bobber.position = new Vector3(3, 0, 5);
        var sprite = free.GetComponent<SpriteRenderer>();
        // Fish start fully transparent and fade in; after 0.5 s the free fish is part faded and
        // 0.5 along x.
        Assert.Equal(Color.clear, sprite.color);
        Engine.Run(0.5f);
        Assert.InRange(sprite.color.a, 0.1f, 0.9f);
        Assert.Equal(0.5f, free.transform.position.x, 2);

        // CircleBobbler puts the circle's centre, position plus transform.right, on the bobber at
        // once; facing +x from there the fish would sit at (2,0,5), and after 0.5 s it has moved
        // along the circle with the centre unchanged.
        caught.CircleBobbler(bobber);
        Vector3 Center() => caught.transform.position + caught.transform.right;
        Assert.True(Vector3.Distance(bobber.position, Center()) < 1e-3f);
        Engine.Run(0.5f);
        // At 1 s the free fish is fully shown; by 1.5 s, near its 2 s lifetime, it is fading out
        // again.
        Assert.True(sprite.color.a > 0.95f);
        Assert.True(Vector3.Distance(bobber.position, Center()) < 1e-3f && caught.transform.position != new Vector3(2, 0, 5));
        Engine.Run(0.5f);
        Assert.InRange(sprite.color.a, 0.1f, 0.9f);
        late.CircleBobbler(bobber);   // caught while fading out: fades back in
        Engine.Run(0.55f);
        // Past 2 s the free fish is destroyed while the circling one lives on, and late has faded
        // back above 0.7.
        Assert.True(free == null && caught != null && late.GetComponent<SpriteRenderer>().color.a > .7f);
    }

    static RoadWaypoint Waypoint(Vector3 at, bool trigger = false, params RoadConnection[] next) => Make<RoadWaypoint>(w =>
    {
        (w.transform.position, w.connections) = (at, next);
        // Layer 2 is Unity's built-in Ignore Raycast layer; the trigger box is what lets a
        // waypoint list the cars inside it, as WORLD2 reads from w2.cars.
        if (trigger) (w.gameObject.AddComponent<BoxCollider>().isTrigger, w.gameObject.layer) = (true, 2);
    });

    static Car CarPrefab()
    {
        var car = Prefab<Car>("Car");
        (car.rb = car.gameObject.AddComponent<Rigidbody>()).useGravity = false;
        car.gameObject.AddComponent<BoxCollider>().center = Vector3.up * .5f;
        car.bodyRenderer = car.gameObject.AddComponent<MeshRenderer>();
        car.materialOptions = new[] { new Material { name = "Red" } };
        return car;
    }

    /// <summary>
    /// Equal minimum and maximum waits give a constant spawn interval.
    /// </summary>
    static CarSpawner Spawner(RoadWaypoint from, int max, float wait, Car prefab = null) => Make<CarSpawner>(s =>
        (s.carPrefab, s.spawnPoints, s.maxCars, s.minSpawnWait, s.maxSpawnWait) = (prefab ?? CarPrefab(), new[] { from }, max, wait, wait));

    static Car[] Cars() => Object.FindObjectsByType<Car>(FindObjectsSortMode.None);

    [Fact]
    public void WORLD1_CarSpawner()
    {
        var goal = Waypoint(new Vector3(30, 0, 30));
        var spawner = Spawner(Waypoint(Vector3.zero, false, new RoadConnection { destination = goal }), 2, .1f);
        Engine.Step(1);
        var first = Cars().Single();
        // The first car spawns at once, faces its connection's destination at (30,0,30), midway
        // between +x and +z, and targets it.
        Assert.True(Vector3.Angle(new Vector3(1, 0, 1), first.transform.forward) < .01f && first.nextWaypoint == goal);
        // With a 0.1 s wait and maxCars 2, a second car arrives but never a third over 60 steps.
        for (int i = 0; i < 60; i++, Engine.Step(1)) Assert.True(Cars().Length <= 2);
        Assert.Equal(2, Cars().Length);
        // RemoveCar frees a slot, and within 0.2 s a new car takes it, keeping two with the
        // removed one gone.
        spawner.RemoveCar(first);
        Engine.Run(.2f);
        Assert.Equal(2, Cars().Length);
        Assert.DoesNotContain(first, Cars());
    }

    [Fact]
    public void WORLD2_CarsDriveAndStop()
    {
        // With green 2, yellow 0.5 and all-red 0.5 the cycle traced in WORLD3 keeps light one red
        // until 3 s and green from 3 s to 5 s.
        var light = Make<Stoplight>(s => (s.greenTime, s.yellowTime, s.allRedTime) = (2, .5f, .5f));
        var w3 = Waypoint(Vector3.forward * 12);
        var w2 = Waypoint(Vector3.forward * 6, true, new RoadConnection { destination = w3 });
        var w1 = Waypoint(Vector3.forward * 2, false, new RoadConnection { destination = w2, stoplight = light });
        var prefab = CarPrefab();
        // A parked car with speed 0 stands on w2, inside its trigger, heading for w3.
        var ahead = Object.Instantiate(prefab, w2.transform.position, Quaternion.identity);
        (ahead.speed, ahead.nextWaypoint) = (0, w3);
        Spawner(Waypoint(Vector3.zero, false, new RoadConnection { destination = w1 }), 1, 100, prefab);
        Engine.Run(.2f);
        var car = Cars().Single(c => c != ahead);
        Assert.Equal(5, car.rb.linearVelocity.magnitude, 3);

        // At 3.5 s light one is green, yet the car still stands at w1 (z 2) while w2 lists the
        // parked car.
        Engine.Run(3.3f);
        Assert.Equal(Stoplight.StoplightColor.Green, light.light1Color);
        Assert.Contains(ahead, w2.cars);
        Assert.InRange(car.transform.position.z, 1.95f, 2.15f);
        Assert.Equal(0, car.rb.linearVelocity.magnitude);
        // By 5 s it has crept to about z 3 and stopped again behind the parked car.
        Engine.Run(1.5f);
        Assert.InRange(car.transform.position.z, 2.9f, 3.2f);
        Assert.Equal(0, car.rb.linearVelocity.magnitude);
        // Once the parked car is destroyed the car drives on and is gone within 2.5 s, w3 having
        // no further connection.
        Object.Destroy(ahead.gameObject);
        Engine.Run(2.5f);
        Assert.True(car == null);
    }

    [Fact]
    public void WORLD3_StoplightCycle()
    {
        // Each lamp is a child named by colour and light number; only the lit ones end up active.
        var light = Make<Stoplight>(s =>
        {
            GameObject Lamp(string n) => Prefabs.Child(s.transform, n);
            (s.red1, s.yellow1, s.green1, s.red2, s.yellow2, s.green2) = (Lamp("R1"), Lamp("Y1"), Lamp("G1"), Lamp("R2"), Lamp("Y2"), Lamp("G2"));
            (s.greenTime, s.yellowTime, s.allRedTime) = (1, .5f, .5f);
        });
        RoadConnection one = new RoadConnection { stoplight = light }, two = new RoadConnection { stoplight = light, secondLight = true };
        // Cumulative times trace the cycle with green 1, yellow 0.5 and all-red 0.5: 0.5 s R1 G2,
        // 1.25 R1 Y2, 1.75 R1 R2, 2.5 G1 R2, 3.25 Y1 R2, 3.75 R1 R2, then 4.5 R1 G2 and 5.25 R1 Y2
        // again.
        foreach (var (wait, lit) in new[] { (.5f, "R1 G2"), (.75f, "R1 Y2"), (.5f, "R1 R2"), (.75f, "G1 R2"), (.75f, "Y1 R2"), (.5f, "R1 R2"), (.75f, "R1 G2"), (.75f, "R1 Y2") })
        {
            Engine.Run(wait);
            // GetComponentsInChildren skips inactive lamps and Skip(1) drops the light's own
            // transform, leaving the lit lamp names in child order.
            Assert.Equal(lit, string.Join(" ", light.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name)));
            // Each RoadConnection reports its stoplight's colour, the second light's when
            // secondLight is set, and its first letter must match the lit lamp.
            Assert.Equal(lit, $"{one.color.ToString()[0]}1 {two.color.ToString()[0]}2");
        }
    }

    [Fact]
    public void AStoplightWithoutLampsStillCycles()
    {
        var light = Make<Stoplight>(s => (s.greenTime, s.yellowTime, s.allRedTime) = (1, .5f, .5f));
        // 2.5 s is the G1 R2 step traced above, reached here with no lamp objects at all.
        Engine.Run(2.5f);
        Assert.Equal((Stoplight.StoplightColor.Green, Stoplight.StoplightColor.Red), (light.light1Color, light.light2Color));
    }

    [Fact]
    public void WORLD4_ClockTower()
    {
        var clock = Make<ClockTower>(c => (c.minuteHand, c.hourHand) = (Prefabs.Child(c.transform, "Minute").transform, Prefabs.Child(c.transform, "Hour").transform));
        void Shows()
        {
            // Minutes include seconds; the minute hand turns -6° per minute and the hour hand -30°
            // per hour, so at 3:30 they stand at -180° and -105°.
            var now = System.DateTime.Now;
            float minutes = now.Minute + now.Second / 60f;
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, -6 * minutes), clock.minuteHand.localRotation) < .5f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, -30 * (now.Hour % 12 + minutes / 60)), clock.hourHand.localRotation) < .5f);
        }
        Engine.Step(1);
        Shows();
        // Zeroed hands stay unchanged at 0.9 s and are right again at 1 s, so the hands are set
        // about once a second rather than every frame.
        clock.minuteHand.localRotation = clock.hourHand.localRotation = Quaternion.identity;
        Engine.Run(.9f);
        Assert.Equal(Quaternion.identity, clock.minuteHand.localRotation);
        Engine.Run(.1f);
        Shows();
    }

    [Fact]
    public void WORLD5_SpinningProp()
    {
        var spin = Make<Rotator>();
        var off = Make<Rotator>(r => r.enabled = false);
        Engine.Run(.5f);
        // 90° after 0.5 s means a default spin of 180° a second about y; the disabled Rotator does
        // not turn.
        Assert.Equal(90, spin.transform.eulerAngles.y, 2);
        Assert.Equal(Quaternion.identity, off.transform.rotation);
    }

    [Fact]
    public void WORLD6_CameraFacingJiggle()
    {
        Make<Camera>(c => (c.tag, c.transform.position) = ("MainCamera", new Vector3(-10, 0, -10)));
        var jiggle = Make<RotateJiggle>(j => (j.rotations, j.startDelay, j.shiftTime) = (new[] { Vector3.forward * 30, Vector3.forward * -30 }, 1, 1));
        var still = Make<RotateJiggle>(j => j.rotations = new Vector3[0]);   // the inspector's default
        // The camera at (-10,0,-10) looks along (1,0,1) to the origin, and the object's forward is
        // turned to that direction, yaw 45°.
        var away = Quaternion.Euler(0, 45, 0);
        Engine.Step(1);
        Assert.True(Quaternion.Angle(away, jiggle.transform.rotation) < .01f);
        // After the 1 s startDelay each 1 s shift takes the next z tilt in turn and wraps: none at
        // 0.9 s, 30° at 1.9, -30° at 2.9, 30° again at 3.9.
        foreach (var (wait, tilt) in new[] { (.9f, 0), (1f, 30), (1f, -30), (1f, 30) })
        {
            Engine.Run(wait);
            Assert.True(Quaternion.Angle(away * Quaternion.Euler(0, 0, tilt), jiggle.transform.rotation) < .5f);
        }
        Assert.True(Quaternion.Angle(away, still.transform.rotation) < .01f);
    }

    // A floor x -1..2, z -1..3.5 with a wall from z 3; the walker starts at the origin facing +z.
    static WalkInCircles Walker(bool counterClockwise = false)
    {
        Make<BoxCollider>(b => (b.center, b.size) = (new Vector3(.5f, -.5f, 1.25f), new Vector3(3, 1, 4.5f)));
        // The wall spans z 3 to 4 and y 0 to 2, at the height of the walker's ray start.
        Make<BoxCollider>(b => (b.center, b.size) = (new Vector3(0, 1, 3.5f), new Vector3(10, 2, 1)));
        return Make<WalkInCircles>(w =>
        {
            (w.raycastStart = Prefabs.Child(w.transform, "Eyes").transform).localPosition = new Vector3(0, .5f, .3f);
            (w.groundCheck = Prefabs.Child(w.transform, "Feet").transform).localPosition = new Vector3(0, -.1f, .3f);
            w.counterClockwise = counterClockwise;
        });
    }

    [Fact]
    public void WORLD7_WalkerTurnsAtWallsAndLedges()
    {
        var t = Walker().transform;
        // Walking +z the walker reaches z 2 after 1 s, is mid-turn at 1.5 s, and faces +x at 2 s,
        // about z 2.5, short of the wall.
        Engine.Run(1);
        Assert.Equal(2, t.position.z, 2);
        Engine.Run(.5f);
        Assert.InRange(t.eulerAngles.y, 10, 80);
        Engine.Run(.5f);
        Assert.Equal(90, t.eulerAngles.y, 3);
        Assert.Equal(2.5f, t.position.z, 1);
        // Heading +x, it turns again before the floor edge at x 2, facing 180° by 3.5 s with x
        // between 1.8 and 1.95.
        Engine.Run(1.5f);
        Assert.Equal(180, t.eulerAngles.y, 3);
        Assert.InRange(t.position.x, 1.8f, 1.95f);
    }

    [Fact]
    public void ACounterClockwiseWalkerTurnsLeft()
    {
        // With counterClockwise set the walker turns left at the wall instead, facing 270° after 2
        // s.
        var t = Walker(true).transform;
        Engine.Run(2);
        Assert.Equal(270, t.eulerAngles.y, 3);
    }
}
