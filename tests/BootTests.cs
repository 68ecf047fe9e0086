/*
 * Boot-time game flows are checked end to end: the loading screen, single GameManager creation,
 * scene transitions to named doors, per-scene settings, saving and restoring, inventory, item
 * text, achievements, music and checkpoint respawn. Each test builds its assets through Prefabs
 * and Make, creates the GameManager with Game(data) once the shared data is filled in, then drives
 * the engine with Step (frames) or Run (seconds) before asserting. TownData registers the "town"
 * scene, whose "east" door spawns the player at (5,0,2); BOOT3, BOOT5 and BOOT11 rely on that
 * spawn point.
 */
using System.IO;
using System.Linq;
using LORMEZA;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : EngineTest
{
    /// <summary>
    /// maxStack defaults to 1, which gives one unit per slot; BOOT6 depends on this for its key.
    /// </summary>
    static Item NewItem(string name, int maxStack = 1)
    {
        var item = Prefabs.Asset<Item>(name);
        item.itemName = name;
        item.maxStack = maxStack;
        return item;
    }

    static CharacterProfile Profile(string name)
    {
        var p = Prefabs.Asset<CharacterProfile>(name);
        p.charaName = name;
        return p;
    }

    // A scene with one door; the player prefab is the game's.
    static SharedData TownData()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        data.playerCharacter = Prefabs.Player();
        Engine.RegisterScene("town", () =>
        {
            var door = Make<Door>(d => d.doorName = "east");
            door.spawnTransform = Prefabs.Child(door.transform, "Spawn").transform;
            door.spawnTransform.position = new Vector3(5, 0, 2);
        });
        return data;
    }

    /// <summary>
    /// Progress is read from Addressables.downloadProgress: 0.5 shows as "50%" with a fill of 0.5,
    /// and 1 lets the menu load.
    /// </summary>
    [Fact]
    public void BOOT1_BootLoadingScreen()
    {
        Engine.RegisterScene("mainMenu", () => new GameObject("Title"));
        Addressables.downloadProgress = 0;
        var screen = Prefabs.LoadingScene("a", "b", "c");
        screen.timePerMessage = 0.1f;
        Engine.Step(2);
        Addressables.downloadProgress = 0.5f;
        Engine.Step();
        Assert.Equal("50%", screen.percent.text);
        Assert.Equal(0.5f, screen.progressBar.fillAmount);
        // Each message is sampled once per 0.1 s, matching timePerMessage; the three samples are
        // sorted before comparing, so only the set of messages is checked, not the order in which
        // they appear.
        var shown = Enumerable.Range(0, 3).Select(_ => { var m = screen.messageDisplay.text; Engine.Run(0.1f); return m; }).ToList();
        Assert.Equal(new[] { "a", "b", "c" }, shown.OrderBy(x => x));
        Addressables.downloadProgress = 1;
        Engine.Step(3);
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
        // Exactly one "Title" object means the mainMenu builder ran once, even though progress
        // stayed at 1 across three frames.
        Assert.Single(Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None), g => g.name == "Title");
    }

    /// <summary>
    /// Two loaders point at the same registered GameManager asset; the test expects one manager in
    /// total, carrying the first loader's test name and party.
    /// </summary>
    [Fact]
    public void BOOT2_AGameManagerInAnyScene()
    {
        var p = Profile("P");
        Engine.RegisterAsset("GameManager", Prefabs.GameManager());
        for (int i = 0; i < 2; i++)
            Make<GameManagerLoader>(l =>
            {
                Prefabs.Set(l, "gameManager", new AssetReferenceGameObject("GameManager"));
                l.testName = "ANNA";
                l.testParty = new[] { p };
            });
        Assert.Single(Object.FindObjectsByType<GameManager>(FindObjectsSortMode.None));
        Assert.Equal("ANNA", GameManager.instance.playerName);
        Assert.Equal(new[] { p }, GameManager.instance.inParty);
    }

    [Fact]
    public void BOOT3_ChangeSceneToANamedDoor()
    {
        var gm = Game(TownData());
        GameManager.StartSceneTransition("town", "east");
        // The transition flag is already set when StartSceneTransition returns; it clears after
        // two frames, and by then the player stands on the east door's spawn at (5,0,2).
        Assert.True(gm.transitioning);
        Engine.Step(2);
        Assert.False(gm.transitioning);
        Assert.Equal("town", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(5, 0, 2), gm.playerInst.transform.position);
        Assert.NotNull(gm.playerInst.GetComponent<PlayerController>());
    }

    /// <summary>
    /// Camera depth of field is expected as soon as the SpecialSceneStuff is made, with focus
    /// distance equal to cameraDistance 12, before any frame runs.
    /// </summary>
    [Fact]
    public void BOOT4_SceneSettingsOnEntry()
    {
        var gm = Game();
        var p = Profile("P");
        gm.inParty.Add(p);
        int entered = 0;
        var bounds = Make<BoxCollider>();
        var scene = Make<SpecialSceneStuff>(s =>
        {
            s.cameraAngle = 40;
            s.cameraDistance = 12;
            s.cameraBoundaries = bounds;
            s.onEnterScene.AddListener(() => entered++);
            s.specialActions = new[] { new SpecialAction { name = "wave", actionEvent = new UnityEngine.Events.UnityEvent() } };
            s.specialActions[0].actionEvent.AddListener(() => entered += 10);
        });
        gm.mainPostProcess.profile.TryGet(out UnityEngine.Rendering.Universal.DepthOfField dof);
        Assert.True(dof.active);
        Assert.Equal(12, dof.focusDistance.value);
        Engine.Step();
        Assert.Equal(scene, gm.currentScene);
        // currentScene is set after one frame, but onEnterScene fires only within the next three,
        // which moves entered from 0 to 1.
        Assert.Equal(0, entered);
        Engine.Step(3);
        Assert.Equal(1, entered);
        Assert.Equal(Quaternion.Euler(40, 0, 0), gm.mainVirtualCam.transform.rotation);
        Assert.Equal(12, gm.mainVirtualCam.GetComponent<Cinemachine.CinemachineFramingTransposer>().m_CameraDistance);
        Assert.Equal(bounds, gm.mainVirtualCam.GetComponent<Cinemachine.CinemachineConfiner>().m_BoundingVolume);
        scene.SetFlag("x");
        // SetFlag takes the bare name "x" and the flag is read back as "$x" from the dialogue
        // storage.
        Assert.True(gm.dialogueRunner.VariableStorage.TryGetValue("$x", out bool x) && x);
        scene.RemoveFromParty(p);
        Assert.Empty(gm.inParty);
        gm.dialogueRunner.yarnProject = Yarn.Unity.YarnProject.FromText("title: T\n---\n<<specialAction wave>>\n===");
        gm.dialogueRunner.StartDialogue("T");
        // The <<specialAction wave>> command runs the matching SpecialAction, which adds 10, so 1
        // + 10 = 11.
        Assert.Equal(11, entered);
    }

    [Fact]
    public void BOOT5_SaveAndContinue()
    {
        var data = TownData();
        var potion = data.items["potion"] = NewItem("Potion", 3);
        var quest = data.quests["q1"] = Prefabs.Asset<Quest>("Quest");
        quest.objectives = new[] { new Objective { item = potion, quantity = 2 } };
        var p = data.characters["p"] = Profile("P");
        var gm = Game(data);
        GameManager.saveLocation = Path.Combine(Application.persistentDataPath, "boot5", "game_0.json");
        gm.SetPlayerName("ANNA");
        gm.playerData.questLog.Add(new QuestProgress { questId = "q1" });
        gm.GetItem(potion);
        gm.GetItem(potion);
        gm.TryUnlockBio("P");
        gm.inParty.Add(p);
        // Two seconds of play before the transition make totalTimePlayed fall between 2 and 3
        // seconds in the file the transition writes.
        Engine.Run(2);
        GameManager.StartSceneTransition("town", "east");
        Engine.Step(2);
        // The save is read and re-serialized here, before ResetData and RestoreSave run, so the
        // time check at the end uses what the transition wrote.
        var saved = JsonUtility.ToJson(JsonUtility.FromJson<DataStorage>(File.ReadAllText(GameManager.saveLocation)));

        gm.ResetData();
        Assert.Equal("", gm.playerName);
        gm.RestoreSave();
        Assert.Equal("ANNA", gm.playerName);
        Assert.Equal(potion, gm.playerData.inventory.Single().item);
        Assert.Equal(2, gm.playerData.inventory[0].quantity);
        // Two potions collected after quest q1 was logged raise its progress to 2, and the restore
        // keeps that value.
        Assert.Equal(2, gm.playerData.questLog[0].quantity);
        Assert.Equal(new[] { "P" }, gm.playerData.biosUnlocked);
        Assert.Equal(new[] { p }, gm.inParty);
        Assert.True(gm.dialogueRunner.VariableStorage.TryGetValue("$lastScene", out string scene) && scene == "town");
        var again = JsonUtility.FromJson<DataStorage>(saved);
        Assert.InRange(again.totalTimePlayed.TotalSeconds, 2, 3);
    }

    /// <summary>
    /// Worked case: potion maxStack 3 and inventorySize 2, so four potions fill the slots as [3,
    /// 1], which leaves no room for the key.
    /// </summary>
    [Fact]
    public void BOOT6_CarryItems()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        var potion = data.items["potion"] = NewItem("Potion", 3);
        var key = data.items["key"] = NewItem("Key");
        var quest = data.quests["q"] = Prefabs.Asset<Quest>("Quest");
        quest.objectives = new[] { new Objective { item = potion, quantity = 2 } };
        var gm = Game(data);
        // The key is listed as a weird item, yet GetItem still refuses it because both slots are
        // taken.
        gm.achievementManager.weirdItems = new[] { key };
        gm.playerData.inventorySize = 2;
        gm.playerData.questLog.Add(new QuestProgress { questId = "q" });
        for (int i = 0; i < 4; i++)
            Assert.True(gm.GetItem(potion));
        Assert.False(gm.GetItem(key));
        Assert.Equal(new[] { 3, 1 }, gm.playerData.inventory.Select(x => x.quantity));
        // Quest progress stops at 2, the objective's quantity, although four potions are held.
        Assert.Equal(2, gm.playerData.questLog[0].quantity);
        // HasItem counts across slots (3 + 1 = 4), and removing 4 empties both slots.
        Assert.True(gm.playerData.HasItem(potion, 4));
        Assert.True(gm.playerData.RemoveItem(potion, 4));
        Assert.Empty(gm.playerData.inventory);
        // A null item is expected to report success rather than failure.
        Assert.True(gm.GetItem(null));
    }

    [Fact]
    public void BOOT7_ItemNamesAndStatText()
    {
        var sword = NewItem("Sword");
        sword.defaultSellPrice = 10;
        var inst = new ItemInstance(sword);
        inst.numberStats.Add(new NumberStat { label = "dmg", value = 5 });
        inst.stringStats.Add(new StringStat { label = "el", value = "fire" });
        // A fresh instance has quantity 1 and takes its sell price from defaultSellPrice.
        Assert.Equal((1, 10), (inst.quantity, inst.sellPrice));
        Assert.Equal("a Sword", inst.nameWithArticle);
        Assert.Equal("Sword", inst.name);
        // With the default article the name reads "a Sword"; an empty article drops the prefix
        // entirely.
        sword.article = "";
        Assert.Equal("Sword", sword.nameWithArticle);
        // Each [label] is replaced by its stat's value, whether the stat is a string or a number:
        // "[el] [dmg]" gives "fire 5".
        Assert.Equal("fire 5", inst.DoReplacements("[el] [dmg]"));
    }

    [Fact]
    public void BOOT8_Achievements()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        var triangle = data.items["triangle"] = NewItem("Triangle", 9);
        var weird = NewItem("Weird");
        var gm = Game(data);
        gm.achievementManager.weirdItems = new[] { weird };
        var head = Prefabs.Child(null, "Head").AddComponent<HeadLook>();
        var chara = Object.Instantiate(Prefabs.Npc()).GetComponent<Chara>();
        chara.headLook = head;
        // One frame is stepped before items arrive, so the NPC with its HeadLook has started up
        // first.
        Engine.Step();
        for (int i = 0; i < 4; i++)
            gm.GetItem(triangle);
        gm.GetItem(weird);
        // The fourth triangle unlocks FourthTriangle, and the listed weird item unlocks Weird.
        Assert.True(Steamworks.SteamUserStats.GetAchievement("FourthTriangle", out bool fourth) && fourth);
        Assert.True(Steamworks.SteamUserStats.GetAchievement("Weird", out bool w) && w);
        gm.achievementManager.achievementPos.position = new Vector3(0, 0, 10);
        head.transform.position = Vector3.zero;
        Engine.Run(0.6f);
        // The head sits at the origin and the achievement point at (0,0,10), so after 0.6 s it
        // faces straight along +Z.
        Assert.Equal(Vector3.forward, head.transform.forward);
    }

    [Fact]
    public void BOOT9_MusicCrossfadeAndMuffle()
    {
        var music = Game().musicPlayer;
        var a = new AudioClip { name = "A" };
        var b = new AudioClip { name = "B" };
        var c = new AudioClip { name = "C" };
        music.LoadMusic(a);
        Engine.Run(1);
        // One second into the first load, source1's volume is about 0.5 (checked to one decimal);
        // by 2.1 s the fade is complete, with source2 playing A at full volume and source1 silent.
        Assert.Equal(0.5f, music.source1.volume, 1);
        Engine.Run(1.1f);
        Assert.Equal((a, 1f, 0f, true), (music.source2.clip, music.source2.volume, music.source1.volume, music.usingSource2));
        // A is expected to start only once on source2.
        Assert.Equal(new[] { a }, music.source2.playedClips); // not restarted after fading in
        music.LoadMusic(b, true);
        Engine.Run(0.5f);
        float p = music.swapProgress;
        // During a swap, the incoming source's volume equals swapProgress.
        Assert.Equal(p, music.source1.volume); // fades in as the other fades out
        music.LoadMusic(c);
        // Loading again mid-swap reverses the swap: if p were 0.25, swapProgress becomes 0.75 and
        // usingSource2 flips back to false.
        Assert.Equal((1 - p, false), (music.swapProgress, music.usingSource2));
        Engine.Run(2);
        // Loading without the second argument leaves the filter at 22000 Hz; passing true brings
        // it down to 1000 Hz within 2.1 s.
        Assert.Equal(22000, music.filter.cutoffFrequency);
        music.LoadMusic(null, true);
        Engine.Run(2.1f);
        Assert.Equal(1000, music.filter.cutoffFrequency);
    }

    [Fact]
    public void BOOT10_MusicFollowsGameTime()
    {
        var gm = Game();
        var music = gm.musicPlayer;
        gm.StartCoroutine(GameManager.StopTime());
        Engine.Run(0.5f);
        // Half a second after StopTime, the time scale and both sources' pitch all read 0.
        Assert.Equal((0f, 0f, 0f), (Time.timeScale, music.source1.pitch, music.source2.pitch));
        music.ReverseTime();
        Engine.Run(0.5f);
        // ReverseTime drives source1 to pitch -1 within 0.5 s.
        Assert.Equal(-1, music.source1.pitch);
        gm.StartCoroutine(GameManager.StartTime());
        Engine.Run(0.5f);
        Assert.Equal((1f, 1f), (Time.timeScale, music.source2.pitch));
        music.mixer.SetFloat("Pitch", 1);
        music.Distort(0.7f, 0.5f);
        Engine.Run(0.5f);
        music.mixer.GetFloat("Pitch", out float pitch);
        // Distort moves the mixer's Pitch toward 0.7 (about 0.7 after 0.5 s) and returns it to 1
        // after a further 0.6 s, checked to two decimals.
        Assert.Equal(0.7f, pitch, 1);
        Engine.Run(0.6f);
        music.mixer.GetFloat("Pitch", out pitch);
        Assert.Equal(1, pitch, 2);
    }

    [Fact]
    public void BOOT11_RespawnAtTheCheckpoint()
    {
        var data = TownData();
        var p = Profile("P");
        // The cave door has no Spawn child, so the respawn position checked later is the door's
        // own position, (1,0,7).
        Engine.RegisterScene("cave", () => Make<Door>(d => d.doorName = "c1").transform.position = new Vector3(1, 0, 7));
        var gm = Game(data);
        GameManager.StartSceneTransition("cave", "");
        Engine.Step(2);
        gm.inParty.Add(p);
        Make<Checkpoint>(c => { c.switchVariable = "cp"; c.doorName = "c1"; c.party = new[] { p }; });
        // The checkpoint is given a frame before its switch variable cp is set, and the party is
        // cleared afterwards, so the checkpoint's own party list is what comes back on respawn.
        Engine.Step();
        gm.SetBool("cp", true);
        gm.inParty.Clear();
        GameManager.StartSceneTransition("town", "east");
        Engine.Step(3);
        // The HUD is hidden before the hit so the test can confirm the respawn turns it back on.
        gm.ui.hud.gameObject.SetActive(false);
        gm.playerInst.TakeHit(null, DamageType.Instant, false);
        // An instant hit followed by 8 s is expected to reload the checkpoint's scene ("cave"),
        // place the player at door c1 and restore the party [p].
        Engine.Run(8);
        Assert.Equal("cave", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(1, 0, 7), gm.playerInst.transform.position);
        Assert.Equal(new[] { p }, gm.inParty);
        Assert.True(gm.ui.hud.gameObject.activeSelf);
    }
}
