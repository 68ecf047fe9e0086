/*
 * Drives the title screen, the pause menu and its pages, and the HUD through xUnit facts that
 * advance frames with Engine.Step and time with Engine.Run. Helpers at the top build what each
 * fact needs. Saved empties the saves folder, registers a title scene and a town scene holding a
 * default door, then plays games through the GameManager so that real save files exist. Title
 * loads the title scene and returns its MainMenu. Page and Row give pause-menu pages and list-row
 * prefabs their own text fields, so pages work without a scene. Each fact presses inputs or clicks
 * buttons, lets time pass, then asserts on the UI, the active scene, the save files and
 * PlayerPrefs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Febucci.UI.Core;
using InputIcons;
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Menus and HUD: the title screen and its saves, the pause menu and its pages, the HUD parts.
public class MenuTests : EngineTest
{
    /// <summary>
    /// The page every wishlist action must open. Both the pause menu's Wishlist and the demo end
    /// menu are checked against exactly this address.
    /// </summary>
    const string Store = "https://store.steampowered.com/app/2428450/";
    /// <summary>
    /// Folder that holds the save files, under the persistent data path. Saved deletes it whole,
    /// and MENU1 checks that the title screen creates it again.
    /// </summary>
    static string Saves => Path.Combine(Application.persistentDataPath, "saves");
    /// <summary>
    /// Whatever the EventSystem has selected now, used to check which control a screen focuses by
    /// default.
    /// </summary>
    static GameObject Selected => EventSystem.current.currentSelectedGameObject;
    /// <summary>
    /// Finds a child by name under parent and clicks it through the EventSystem. Find returns null
    /// for a missing name, so a renamed button fails here with a null reference rather than a
    /// failed assertion.
    /// </summary>
    static void Click(Transform parent, string button) => EventSystem.current.Click(parent.Find(button).gameObject);

    // Fills the named text fields of a page or row with texts of their own.
    static void Texts(Component c, params string[] fields)
    {
        // Each name is used both as the child's name and as the field set on c, so the names must
        // match the component's own text fields exactly.
        foreach (var f in fields)
            Prefabs.Set(c, f, Prefabs.Add<TextMeshProUGUI>(c.transform, f, true));
    }

    // A page of the pause menu, shown through its CanvasGroup.
    static T Page<T>(System.Action<T> fill, params string[] texts) where T : SubMenu => Make<T>(p =>
    {
        // Pages fade through canvasGroup.alpha, which MENU6 reads back, so every page gets its own
        // group before fill runs.
        p.canvasGroup = p.gameObject.AddComponent<CanvasGroup>();
        Texts(p, texts);
        fill(p);
    });

    // A list row or tile prefab: T beside its Button.
    static T Row<T>(System.Action<T> fill, params string[] texts) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        // Kept inactive while its parts are added, so Awake and OnEnable do not run on the
        // template itself.
        go.SetActive(false);
        var row = go.AddComponent<T>();
        // Every row type must expose a field named selectable; the facts select rows and check
        // navigation through it.
        Prefabs.Set(row, "selectable", go.AddComponent<Button>());
        Texts(row, texts);
        // fill may be null, as for the quest rows, which need nothing beyond their label.
        fill?.Invoke(row);
        Engine.MakeAsset(go);
        return row;
    }

    // The player in play, named by the manager, after its Start.
    static PlayerController Player(GameManager gm, string name = "ABCD")
    {
        // Set before the player is made, so the player's Start, run by the Step below, picks up
        // this name. MENU12 and MENU13 depend on the letters of this name.
        gm.playerName = name;
        var player = Object.Instantiate(Prefabs.Player());
        Engine.Step();
        return player;
    }

    // An emptied saves folder, then games saved by the GameManager itself (Play) in a town with a default door.
    static GameManager Saved(params string[] names)
    {
        // Deleting the whole folder keeps saves from an earlier fact out of the list; true makes
        // the delete recursive.
        if (Directory.Exists(Saves)) Directory.Delete(Saves, true);
        var data = Prefabs.Asset<SharedData>("SharedData");
        // The player prefab and AMY must be in the shared data before the manager is made from it,
        // because Play adds every character to the party.
        data.playerCharacter = Prefabs.Player();
        data.characters["amy"] = Prefabs.Asset<CharacterProfile>("AMY");
        var gm = Game(data);
        Engine.RegisterScene("mainMenu", Prefabs.MainMenuScene);
        // The town holds one default door at (3,0,0). MENU2 checks that a continued game puts the
        // player at this position and turns the follow zone on, which is why the zone starts
        // inactive.
        Engine.RegisterScene("town", () => Make<Door>(d =>
        {
            (d.defaultDoor, d.doorTransform) = (true, d.transform);
            d.transform.position = new Vector3(3, 0, 0);
            d.doorFollowZone = Prefabs.Add<DoorFollowZone>(d.transform, "Zone");
            d.doorFollowZone.gameObject.SetActive(false);
        }));
        // The index is the save slot, so a null name leaves a gap. For example, Saved("ANNA",
        // null, "BOB") writes game_0 and game_2 but no game_1.
        for (int i = 0; i < names.Length; i++)
            if (names[i] != null) Play(gm, i, names[i]);
        return gm;
    }

    // A new game as name with AMY in the party: 2 s of play, then into town, which writes game_i.json.
    static void Play(GameManager gm, int i, string name)
    {
        // Resets the manager first, so each Play starts a fresh game instead of carrying over the
        // previous save's data.
        gm.ResetData();
        // Static path that the transition into town writes to.
        GameManager.saveLocation = Path.Combine(Saves, $"game_{i}.json");
        gm.SetPlayerName(name);
        gm.inParty.AddRange(gm.sharedData.characters.Values);
        // These two seconds of play are what MENU2 later reads back as the play time 00:00:02.
        Engine.Run(2);
        // Entering town is what writes the save. Step(2) lets the scene change finish before the
        // next Play resets the data.
        GameManager.StartSceneTransition("town", "");
        Engine.Step(2);
    }

    // The title scene as the program loads it, after its Start.
    static MainMenu Title()
    {
        // Loads the scene registered in Saved. The two steps let it load and let its objects run
        // Start.
        SceneManager.LoadScene("mainMenu");
        Engine.Step(2);
        // Found by type rather than kept, because each load builds a new menu.
        return Object.FindFirstObjectByType<MainMenu>();
    }

    [Fact]
    public void MENU1_TitleScreen()
    {
        // With no names given, Saved only empties the folder, and the title screen must create it
        // again.
        var gm = Saved();
        var menu = Title();
        Assert.True(Directory.Exists(Saves));
        Assert.False(gm.ui.hud.gameObject.activeSelf);
        // There are no saves, so Continue is hidden and the default focus falls on Start.
        Assert.False(menu.continueBtn.gameObject.activeSelf);
        Assert.Equal(menu.startBtn.gameObject, Selected);
        // The music slider reads 0 right after load and 1 two frames later, so the settings screen
        // fills its sliders after the first frames, not at load.
        Assert.Equal(0, menu.settingsScreen.musicSlider.value);
        Engine.Step(2);
        Assert.Equal(1, menu.settingsScreen.musicSlider.value);

        Play(gm, 0, "ANNA");
        // A save whose strings list is empty does not count as a game: after the reload otherNames
        // still holds only ANNA.
        File.WriteAllText(Path.Combine(Saves, "game_5.json"), "{\"strings\":[]}");
        menu = Title();
        Assert.Equal(new[] { "ANNA" }, gm.otherNames);
        Assert.True(menu.continueBtn.gameObject.activeSelf);
        // With a save present, Continue is shown and takes the default focus in place of Start.
        Assert.Equal(menu.continueBtn.gameObject, Selected);
        Click(menu.firstScreen, "Quit");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void MENU2_PickContinueOrDeleteASave()
    {
        var gm = Saved("ANNA", "BOB");
        // An empty object and a file cut off mid-array are both skipped without failing the load,
        // since only the two real saves are listed.
        File.WriteAllText(Path.Combine(Saves, "game_7.json"), "{}");
        File.WriteAllText(Path.Combine(Saves, "game_8.json"), "{\"strings\":[");
        var menu = Title();
        // The order of otherNames is not fixed, so it is sorted before comparing.
        Assert.Equal(new[] { "ANNA", "BOB" }, gm.otherNames.OrderBy(n => n));
        Click(menu.firstScreen, "Continue");
        SaveSelectListItem[] Rows() => menu.saveFileList.GetComponentsInChildren<SaveSelectListItem>();
        void Choose(string name) => EventSystem.current.Click(Rows().Single(r => r.nameLabel.text == name).button.gameObject);
        Assert.Equal(2, Rows().Length);
        // The content is scrolled far down. Selecting the second row must bring it back into view,
        // which puts the content at y 55.
        menu.nameListScroll.content.anchoredPosition = new Vector2(0, 500);
        EventSystem.current.SetSelectedGameObject(Rows()[1].gameObject);
        Assert.Equal(55, menu.nameListScroll.content.anchoredPosition.y);
        Choose("BOB");
        // Deleting BOB's save goes back to the file list one frame later.
        Click(menu.fileDetailsScreen, "Delete");
        Engine.Step();
        Assert.True(menu.fileSelectScreen.gameObject.activeSelf);
        Choose("ANNA");
        // The details show the name, the play time as hh:mm:ss from the two seconds played, and
        // chapter 1.
        Assert.Equal(("ANNA", "00:00:02", "1"), (menu.detailsName.text, menu.detailsTime.text, menu.detailsChapter.text));
        Click(menu.fileDetailsScreen, "Continue");
        Engine.Step();
        // Continuing loads the saved town, restores the player's name and shows the HUD again.
        Assert.Equal(("town", "ANNA", true), (SceneManager.GetActiveScene().name, gm.playerName, gm.ui.hud.gameObject.activeSelf));
        // The save location points back at slot 0, so later saves overwrite the same file.
        Assert.Equal(Path.Combine(Saves, "game_0.json"), GameManager.saveLocation);
        var door = Object.FindFirstObjectByType<Door>();
        Assert.True(gm.playerInst != null);   // the player spawned in town, not the one the load destroyed
        Assert.Equal(door.transform.position, gm.playerInst.transform.position);
        // The party comes back from the save with AMY exactly once.
        Assert.Equal(new[] { "AMY" }, gm.inParty.Select(p => p.name));
        Assert.True(door.doorFollowZone.gameObject.activeSelf);
    }

    [Fact]
    public void MENU3_NewGame()
    {
        // Slots 0 and 2 are used and slot 1 is empty. The new game is saved as game_3, so it
        // neither fills the gap nor reuses a taken slot.
        var gm = Saved("ANNA", null, "BOB");
        // The intro scene is empty; only the scene change and the HUD matter here.
        Engine.RegisterScene("intro", () => { });
        Click(Title().firstScreen, "New Game");
        Engine.Step();
        Assert.Equal(Path.Combine(Saves, "game_3.json"), GameManager.saveLocation);
        Assert.Equal(("intro", true), (SceneManager.GetActiveScene().name, gm.ui.hud.gameObject.activeSelf));
    }

    [Fact]
    public void MENU4_Settings()
    {
        var gm = Saved();
        // Preferences are stored before the manager's Start reads them. MusicVolume 0.1 and
        // camShake 0.5 come back through the mixer and the shake settings below, and forceGlyphs 1
        // turns the toggle on.
        PlayerPrefs.SetFloat("MusicVolume", .1f);
        PlayerPrefs.SetFloat("camShake", .5f);
        PlayerPrefs.SetInt("forceGlyphs", 1);
        PlayerPrefs.SetInt("glyphOption", 0);
        Engine.Step(3);   // the GameManager's Start loads the pause menu's page
        var pause = gm.ui.settings;
        Assert.Equal((.1f, true), (pause.musicSlider.value, pause.forceGlyphs.isOn));
        InputIconsManagerSO.SwitchDevice(new Gamepad());
        Engine.Run(0.6f);
        // With glyphs forced, switching to a gamepad leaves the action button at the origin.
        // Without forcing it drops to y -100, as MENU13 shows.
        Assert.Equal(Vector3.zero, gm.ui.buttonMap.actionBtn.transform.position);   // the forced glyphs hold the HUD
        gm.ui.buttonMap.UpdateKeyboardState(false);
        Engine.Run(0.6f);
        // Loading the title brings its own settings screen, which is a different object from the
        // pause page.
        var settings = Title().settingsScreen;
        settings.uiSlider.value = .5f;
        settings.SetUIVolume();
        Engine.Step(2);
        Engine.Run(0.6f);
        gm.musicPlayer.mixer.GetFloat("MusicVolume", out float music);
        gm.musicPlayer.mixer.GetFloat("SfxVolume", out float sfx);
        // The stored 0.1 reaches the mixer as -20 and also becomes the default music volume. The
        // sfx level was never stored and sits at 0.
        Assert.Equal((-20f, -20f, 0f), (music, gm.defaultMusicVolume, sfx));
        // The single camShake preference drives both the effects' global shake multiplier and the
        // impulse listener's gain.
        Assert.Equal((.5f, .5f), (CartoonFX.CFXR_Effect.GLOBAL_CAMERA_SHAKE_MULTIPLIER, gm.impulseListener.m_Gain));
        Assert.True(settings.glyphOption.gameObject.activeSelf);
        Assert.Equal(Vector3.zero, gm.ui.buttonMap.actionBtn.transform.position);
        // Changing the UI volume does not store a UiVolume preference, so the -1 fallback comes
        // back.
        Assert.Equal(-1, PlayerPrefs.GetFloat("UiVolume", -1));
        settings.musicSlider.value = 1;
        settings.SetMusicVolume();
        Assert.Equal(1, PlayerPrefs.GetFloat("MusicVolume"));
        settings.forceGlyphs.isOn = false;
        settings.ForceGlyphsChange();
        // Turning forced glyphs off hides the choice of glyph option.
        Assert.False(settings.glyphOption.gameObject.activeSelf);
        pause.sfxSlider.value = .5f;
        pause.SetSFXVolume();
        // The pause page's sfx slider stores its value under the same SfxVolume key.
        Assert.Equal(.5f, PlayerPrefs.GetFloat("SfxVolume"));
    }

    [Fact]
    public void MENU5_PauseMenu()
    {
        var gm = Game();
        var menus = gm.ui.menus;
        Player(gm);
        gm.money = 7;
        // While a scene transition runs, pressing Menu does not open the menu.
        gm.transitioning = true;
        InputAction.Press("Gameplay/Menu");
        Assert.False(menus.IsOpen());
        InputAction.Release("Gameplay/Menu");
        gm.transitioning = false;
        InputAction.Press("Gameplay/Menu");
        Engine.Run(0.5f);
        // Opening stops time, blocks the game, slides the panel to its open position, hides the
        // HUD and refreshes the money text to 7.
        Assert.True(menus.IsOpen() && gm.GetBlock());
        Assert.Equal((0f, menus.openPosition), (Time.timeScale, menus.rect.anchoredPosition));
        Assert.Equal((false, "7"), (gm.ui.hud.gameObject.activeSelf, gm.ui.moneyText.text));
        InputAction.Release("Gameplay/Menu");
        InputAction.Press("Gameplay/Menu");
        // A second press closes the menu. The panel is still active 0.15 s later and inactive at
        // its closed position by 0.25 s.
        Engine.Run(0.15f);
        Assert.True(menus.gameObject.activeSelf);
        Engine.Run(0.1f);
        Assert.Equal((false, menus.closedPosition), (menus.gameObject.activeSelf, menus.rect.anchoredPosition));
        Engine.Run(0.2f);
        // Time scale, the game block and the HUD come back only after a further 0.2 s.
        Assert.Equal((1f, false, true), (Time.timeScale, gm.GetBlock(), gm.ui.hud.gameObject.activeSelf));
    }

    [Fact]
    public void MENU6_PauseSubPages()
    {
        var gm = Game();
        var menus = gm.ui.menus;
        var map = menus.submenus[0];
        Engine.Step();
        // Opened straight through the UI, without any input.
        gm.ui.OpenMenus();
        Engine.Run(0.5f);
        Click(menus.rect, "Map");
        Engine.Run(0.2f);
        // After 0.2 s the map page is only partway through its fade-in.
        Assert.InRange(map.canvasGroup.alpha, 0.5f, 0.99f);
        Engine.Run(0.4f);
        // Once the page has faded in, time stays stopped, the submenu buttons become
        // non-interactive and the money display is hidden.
        Assert.Equal((0f, false, 1f, 0f), (Time.timeScale, menus.subMenuBtns[0].interactable, map.canvasGroup.alpha, gm.ui.moneyUI.alpha));
        Assert.Equal(map.defaultSelected.gameObject, Selected);
        // Closing sub menus with false keeps the pause menu open, makes its buttons interactive
        // again and returns focus to the Map button.
        menus.CloseSubMenus(false);
        Engine.Run(0.6f);
        Assert.Equal((true, 0f, 1f), (menus.otherBtns[0].interactable, map.canvasGroup.alpha, gm.ui.moneyUI.alpha));
        Assert.Equal(menus.subMenuBtns[0].gameObject, Selected);
        menus.OpenSubMenu(0);
        Engine.Run(0.6f);
        // Close(true) followed by CloseSubMenus(false) in the same frame still fades both the page
        // and the money display out to 0.
        menus.Close(true);
        menus.CloseSubMenus(false);
        Engine.Run(0.6f);
        Assert.Equal((0f, 0f), (map.canvasGroup.alpha, gm.ui.moneyUI.alpha));
    }

    [Fact]
    public void MENU7_QuitToTitleWishlist()
    {
        var gm = Game();
        var menus = gm.ui.menus;
        Engine.RegisterScene("mainMenu", Prefabs.MainMenuScene);
        Engine.Step();
        gm.ui.OpenMenus();
        Engine.Run(0.5f);
        // Opening the pause menu stopped time, and quitting must restore it.
        Assert.Equal(0, Time.timeScale);
        Click(menus.rect, "Quit");
        Engine.Step(2);
        // Quitting to the title restores normal time and loads the title scene.
        Assert.Equal((1f, "mainMenu"), (Time.timeScale, SceneManager.GetActiveScene().name));
        // The menu is left closed and the game unblocked, so the title does not start paused.
        Assert.False(menus.IsOpen() || gm.GetBlock());
        gm.ui.Wishlist();
        // Exactly one page is opened, the store page held in Store.
        Assert.Equal(Store, Application.openedURLs.Single());
    }

    [Fact]
    public void MENU8_MenuIconButtons()
    {
        var gm = Game();
        var canvas = Prefabs.Child(null, "Canvas", true).transform;
        var plain = Prefabs.Button(canvas, "Plain");
        var button = Prefabs.Button(canvas, "Play");
        button.glow = Prefabs.Add<Image>(button.transform, "Glow", true);
        button.glow.color = Color.clear;
        int pressed = 0;
        button.onPress.AddListener(() => pressed++);
        // Time is stopped, so the icon animation below can only run on unscaled time, as it must
        // in the paused menu.
        Time.timeScale = 0;
        plain.Select();
        // A button without a glow still shows its label when selected.
        Assert.True(plain.label.activeSelf);
        button.Select();
        Engine.Run(0.5f);
        // Selecting the icon button scales its icon to 1.2, brightens the glow to white, shows its
        // label and hides the other button's label.
        Assert.Equal((Vector3.one * 1.2f, Color.white, true, false), (button.icon.localScale, button.glow.color, button.label.activeSelf, plain.label.activeSelf));
        // Each of the two selections plays one navigation sound.
        Assert.Equal(2, gm.navSound.playedClips.Count);
        EventSystem.current.Submit();
        EventSystem.current.Click(button.icon.gameObject);
        // Submitting and clicking the icon each fire onPress once.
        Assert.Equal(2, pressed);
        plain.Select();
        Engine.Run(0.5f);
        // When the button loses selection, the icon goes back to scale 1, the glow fades fully out
        // and the label is hidden.
        Assert.Equal((Vector3.one, 0f, false), (button.icon.localScale, button.glow.color.a, button.label.activeSelf));
    }

    /// <summary>
    /// Registers an item under its lower-case name, with a description that the details text must
    /// end with.
    /// </summary>
    static Item NewItem(SharedData data, string name, int maxStack = 1)
    {
        // The dictionary key is lower case while itemName keeps its case, which is how MENU9 can
        // see the display name turned to upper case.
        var item = data.items[name.ToLower()] = Prefabs.Asset<Item>(name);
        (item.itemName, item.maxStack, item.menuDescription) = (name, maxStack, "About " + name);
        return item;
    }

    [Fact]
    public void MENU9_InventoryPage()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        var gm = Game(data);
        var page = Page<Inventory>(p =>
        {
            p.listHolder = (RectTransform)Prefabs.Child(p.transform, "List", true).transform;
            p.backBtn = Prefabs.Add<Button>(p.transform, "Back", true);
            p.detailsGroup = Prefabs.Child(p.transform, "Details", true);
            p.NoItemsMessage = Prefabs.Child(p.transform, "No Items", true);
            p.icon = Prefabs.Add<Image>(p.transform, "Icon", true);
            p.listItemPrefab = Row<InventoryListItem>(r => r.icon = Prefabs.Add<Image>(r.transform, "Icon", true), "label");
        }, "itemNameDisplay", "sellPriceDisplay", "detailsDisplay");
        page.Set();
        // With an empty inventory, Set shows the no-items message.
        Assert.True(page.NoItemsMessage.activeSelf);
        var potion = NewItem(data, "Potion", 3);
        // Three potions against a max stack of 3 make one stack, shown as a single row with a
        // count.
        for (int i = 0; i < 3; i++) gm.GetItem(potion);
        gm.GetItem(NewItem(data, "Key"));
        page.Set();
        // Calling Set twice must not duplicate rows. The Step lets the replaced rows be destroyed,
        // since Unity destroys objects at the end of the frame.
        page.Set();
        Engine.Step();
        var rows = page.listHolder.GetComponentsInChildren<InventoryListItem>();
        Assert.Equal(new[] { "Potion x 3", "Key" }, rows.Select(r => r.label.text));
        // Navigation is wired explicitly: Back goes down to the first row, the first row goes up
        // to Back and down to the second, and the second goes up to the first.
        Assert.Equal((rows[0].selectable, page.backBtn, rows[1].selectable), (page.backBtn.navigation.selectOnDown, rows[0].selectable.navigation.selectOnUp, rows[0].selectable.navigation.selectOnDown));
        Assert.Equal(rows[0].selectable, rows[1].selectable.navigation.selectOnUp);
        // With rows present, the no-items message is hidden, and the details stay hidden until a
        // row is selected.
        Assert.False(page.NoItemsMessage.activeSelf || page.detailsGroup.activeSelf);
        rows[0].selectable.Select();
        // Selecting the potion row shows its name in upper case.
        Assert.Equal("POTION", page.itemNameDisplay.text);
        // The price text keeps its markup and a CRLF break before the amount.
        Assert.Equal("<b><size=30>Sell Price:</size></b>\r\n10g", page.sellPriceDisplay.text);
        Assert.EndsWith("\r\nAbout Potion", page.detailsDisplay.text);
    }

    [Fact]
    public void MENU10_QuestLogPage()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        // Targets of 3, 1 and 0 give three cases: q1 is in progress, q2 is marked complete below,
        // and q3 has nothing to count.
        foreach (var (id, quantity) in new[] { ("q1", 3), ("q2", 1), ("q3", 0) })
        {
            var q = data.quests[id] = Prefabs.Asset<Quest>(id);
            (q.title, q.completeMessage) = ("Quest " + id, "Thanks " + id);
            q.objectives = new[] { new Objective { title = "Find " + id, details = "Look around", quantity = quantity } };
        }
        var gm = Game(data);
        gm.playerData.questLog.Add(new QuestProgress { questId = "q1", quantity = 1 });
        gm.playerData.questLog.Add(new QuestProgress { questId = "q2", complete = true });
        gm.playerData.questLog.Add(new QuestProgress { questId = "q3" });
        var page = Page<QuestLog>(p =>
        {
            p.listHolder = (RectTransform)Prefabs.Child(p.transform, "List", true).transform;
            p.backBtn = Prefabs.Add<Button>(p.transform, "Back", true);
            p.detailsGroup = Prefabs.Child(p.transform, "Details", true);
            p.listItemPrefab = Row<QuestListItem>(null, "label");
        }, "itemNameDisplay", "detailsDisplay", "numberDisplay");
        page.Set();
        var rows = page.listHolder.GetComponentsInChildren<QuestListItem>();
        // Rows follow the order of the quest log.
        Assert.Equal(new[] { "Quest q1", "Quest q2", "Quest q3" }, rows.Select(r => r.label.text));
        (string, string, bool) Shown(int i)
        {
            rows[i].selectable.Select();
            return (page.itemNameDisplay.text, page.detailsDisplay.text, page.numberDisplay.gameObject.activeSelf);
        }
        Assert.Equal(("Find q1", "Look around", true), Shown(0));
        // The count shows progress over the objective's target, so 1 of 3 is 1/3.
        Assert.Equal("1/3", page.numberDisplay.text);
        // A complete quest shows COMPLETE and its completion message in place of its objective,
        // with no count.
        Assert.Equal(("COMPLETE", "Thanks q2", false), Shown(1));
        // A quest with a target of 0 shows its objective but no count.
        Assert.Equal(("Find q3", "Look around", false), Shown(2));
    }

    [Fact]
    public void MENU11_CharacterBios()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        var names = new[] { "ANNA", "BOB", "CID", "DOT", "EVE", "FAY", "GUS", "HAL" };
        foreach (var n in names)
            (data.characters[n.ToLower()] = Prefabs.Asset<CharacterProfile>(n)).charaName = n;
        var anna = data.characters["anna"];
        // A name in braces is replaced by that character's name, so {bob} becomes BOB.
        anna.body = "Sister of {bob}.";
        // Gives ANNA skin index 1, which the preview must report after she is selected.
        anna.chosenOptions = new CharacterCreator.SerializeableChosenOptions(new List<CharacterCreator.SerializeableChosenOption>(), 1);
        // HAL's bio is hidden, and GUS is left locked below, so six of the eight names get tiles.
        data.characters["hal"].showBio = false;
        var gm = Game(data);
        foreach (var n in names.Where(n => n != "GUS")) gm.TryUnlockBio(n);
        var bio = Page<Bio>(b =>
        {
            var preview = b.charaPreview = Prefabs.Add<CharacterCreator.CreatedCharacter>(b.transform, "Preview");
            preview.animator = preview.gameObject.AddComponent<Animator>();
            preview.options = Prefabs.Asset<CharacterCreator.CharacterOptions>("Options");
            preview.options.skinMaterialOptions = new[] { new CharacterCreator.SkinOption(), new CharacterCreator.SkinOption() };
            b.characCam = Prefabs.Child(b.transform, "Camera");
            b.gridHolder = (RectTransform)Prefabs.Child(b.transform, "Grid", true).transform;
            b.backBtn = Prefabs.Add<Button>(b.transform, "Back", true);
            b.faceSelectBtn = Row<FaceSelectBtn>(t => (t.headImage, t.selectedFrame) = (Prefabs.Add<Image>(t.transform, "Head", true), Prefabs.Child(t.transform, "Frame", true)));
        }, "nameText", "professionLabel", "ageLabel", "interestsLabel", "dislikesLabel", "longDescription");
        Engine.Step();
        FaceSelectBtn[] Tiles() => bio.gridHolder.GetComponentsInChildren<FaceSelectBtn>();
        var tiles = Tiles();
        // Tiles follow the order of the names, without HAL and GUS.
        Assert.Equal(names.Take(6), tiles.Select(t => t.profile.charaName));
        // Back leads down to the first tile, and the last tile's up leads to the first.
        Assert.Equal((tiles[0].selectable, tiles[0].selectable), (bio.backBtn.navigation.selectOnDown, tiles[5].selectable.navigation.selectOnUp));
        // The first tile's down leads to the last tile, and the last tile has no left neighbour.
        Assert.Equal((tiles[5].selectable, null), (tiles[0].selectable.navigation.selectOnDown, tiles[5].selectable.navigation.selectOnLeft));
        // The preview camera stays off until a tile is selected.
        Assert.False(bio.characCam.activeSelf);
        tiles[0].selectable.Select();
        Assert.True(bio.characCam.activeSelf && tiles[0].selectedFrame.activeSelf);
        Assert.Equal((1, "ANNA", "Sister of BOB."), (bio.charaPreview.GetSkin(), bio.nameText.text, bio.longDescription.text));
        // The age follows a bold header and a newline.
        Assert.EndsWith("Age:</size></b>\n25", bio.ageLabel.text);
        gm.TryUnlockBio("GUS");
        // Show rebuilds the grid, so unlocking GUS adds a seventh tile.
        bio.Show();
        Assert.Equal(7, Tiles().Length);
    }

    [Fact]
    public void MENU12_BindLettersToQuickActions()
    {
        var data = Prefabs.Asset<SharedData>("SharedData");
        // Every letter from A to Z gets a description, so any name's letters can be described.
        for (char c = 'A'; c <= 'Z'; c++)
        {
            var d = Prefabs.Asset<LetterDescription>(c.ToString());
            (d.letter, d.description) = (c, "About " + c);
            data.letterDescriptions.Add(d);
        }
        var gm = Game(data);
        var player = Player(gm, "ABCD");
        gm.SetBlock(true);
        var page = Page<ButtonAssignment>(b =>
        {
            b.buttonMap = gm.ui.buttonMap;
            b.cursor = Prefabs.Child(b.transform, "Cursor", true).transform;
            b.backBtn = Prefabs.Add<Button>(b.transform, "Back", true);
            b.canvas = gm.ui.GetComponent<Canvas>();
        }, "nameDisplay", "letterDescription");
        page.Set();
        // Holds a sideways tilt for three frames, then centres it for one, so each call moves the
        // cursor one letter.
        void Tilt(float x)
        {
            InputAction.SetValue("Gameplay/Movement", new Vector2(x, 0));
            Engine.Step(3);
            InputAction.SetValue("Gameplay/Movement", Vector2.zero);
            Engine.Step();
        }
        Tilt(-1);
        // The player is named ABCD. A single left tilt lands on D.
        Assert.StartsWith("Letter: D\n", page.letterDescription.text);
        float atD = page.cursor.position.x;
        Tilt(1);
        Tilt(1);
        Tilt(1);
        // Three right tilts from D end on C, D to A to B to C, so the cursor wraps past the end.
        // The cursor ends 18 units left of where it stood at D.
        Assert.Equal(atD - 18, page.cursor.position.x);
        // The description lists the letter, its damage, whether it passes through walls, then the
        // letter's own text.
        Assert.Equal("Letter: C\nDamage: None\nCan Pass Through Walls: No\n\nAbout C", page.letterDescription.text);
        InputAction.Press("Gameplay/QuickAction1");
        // QuickAction1 binds the current letter. Slot 0 gets index 2, which is C in ABCD, and the
        // HUD's first ability button shows C.
        Assert.Equal((2, "C"), (player.quickActionAssignments[0], gm.ui.buttonMap.abilityBtns[0].text));
        page.Hide();
        InputAction.Press("Gameplay/QuickAction2");
        Tilt(1);
        // Once the page is hidden, QuickAction2 does not bind C and tilting no longer moves the
        // selection off C.
        Assert.Equal(1, player.quickActionAssignments[1]);
        Assert.StartsWith("Letter: C\n", page.letterDescription.text);
    }

    [Fact]
    public void MENU13_HudControlHints()
    {
        var gm = Game();
        var hints = gm.ui.buttonMap;
        var player = Player(gm, "ABC");
        // Indices 0, 2 and 5 into ABC give A, C and an empty label, since 5 is past the end.
        hints.Set("ABC", new[] { 0, 2, 5 });
        Assert.Equal(new[] { "A", "C", "" }, hints.abilityBtns.Take(3).Select(t => t.text));
        Make<EventInteractionTrigger>(t => t.promptLabel = "Talk").gameObject.AddComponent<BoxCollider>().isTrigger = true;
        // The trigger overlaps the player. Three frames let its prompt label reach the action
        // button.
        Engine.Step(3);
        Assert.Equal("Talk", hints.actionBtn.text);
        InputIconsManagerSO.SwitchDevice(new Gamepad());
        Engine.Run(0.6f);
        // On a gamepad the action button drops to y -100.
        Assert.Equal(new Vector3(0, -100, 0), hints.actionBtn.transform.position);
        gm.ui.settings.forceGlyphs.isOn = true;
        InputIconsManagerSO.SwitchDevice(Keyboard.current);
        Engine.Run(0.6f);
        // Forcing glyphs keeps that layout even after switching back to the keyboard.
        Assert.Equal(new Vector3(0, -100, 0), hints.actionBtn.transform.position);
    }

    [Fact]
    public void MENU14_HudHearts()
    {
        var gm = Game();
        var prefab = Prefabs.Player();
        prefab.GetComponent<Chara>().MaxHP = 4;
        var player = Object.Instantiate(prefab).GetComponent<Chara>();
        Engine.Step();
        var hearts = gm.ui.heartContainer;
        // Shows two full hearts out of four. The hearts sit 25 units apart from 0 on layer 5,
        // Unity's UI layer.
        hearts.InitHearts(2, 4);
        Engine.Step();
        var shown = hearts.GetComponentsInChildren<Image>();
        Assert.Equal(new[] { 0f, 25, 50, 75 }, shown.Select(h => h.rectTransform.anchoredPosition.x));
        Assert.All(shown, h => Assert.Equal(5, h.gameObject.layer));
        Assert.Equal(2, shown.Count(h => h.sprite == hearts.fullHeart));
        player.TakeHit(null, DamageType.Slash, false);
        // The hit redraws the hearts from the player's own health, 4 less one, so three are full
        // even though InitHearts showed two.
        Assert.Equal(3, shown.Count(h => h.sprite == hearts.fullHeart));
    }

    [Fact]
    public void MENU15_InteractionPrompt()
    {
        var gm = Game();
        // A canvas scale of 2 halves the on-canvas offset computed in Expected.
        gm.ui.GetComponent<Canvas>().scaleFactor = 2;
        var player = Player(gm);
        player.transform.position = new Vector3(1, 0, 10);
        var chest = Make<EventInteractionTrigger>(t => (t.promptLabel, t.promptHeight) = ("Open", 2));
        chest.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        chest.transform.position = player.transform.position;
        Engine.Step(3);
        var prompt = gm.ui.interactPrompt;
        // Takes the point promptHeight above the chest into screen space, measures it from the
        // centre of a 1920 by 1080 screen, then divides by the canvas scale. A screen point of
        // (1160, 640), for example, gives (100, 50).
        Vector2 Expected() => ((Vector2)Camera.main.WorldToScreenPoint(chest.transform.position + Vector3.up * 2) - new Vector2(960, 540)) / 2;
        Assert.Equal("Open", prompt.label.text);
        Assert.Equal(Expected(), ((RectTransform)prompt.transform).anchoredPosition);
        chest.transform.position += Vector3.up * 0.5f;
        Engine.Step(2);
        // The prompt follows the trigger when the trigger moves.
        Assert.Equal(Expected(), ((RectTransform)prompt.transform).anchoredPosition);
        Object.Destroy(chest.gameObject);
        Engine.Step(3);
        // Destroying the trigger hides the prompt.
        Assert.False(prompt.gameObject.activeSelf);
    }

    [Fact]
    public void MENU16_AreaNameCard()
    {
        var gm = Game();
        var card = gm.ui.areaCard = Prefabs.Add<AreaCard>(gm.ui.transform, "Area Card", true);
        card.text = card.gameObject.AddComponent<TextMeshProUGUI>();
        card.typewriter = card.gameObject.AddComponent<TypewriterCore>();
        card.canvasGroup = card.gameObject.AddComponent<CanvasGroup>();
        card.text.SetText("Old");
        card.gameObject.SetActive(false);
        gm.ui.areaCard.DisplayCard("Forest", 3);
        Engine.Run(0.9f);
        // Run times add up. At 0.9 s the old text is cleared and the card is still invisible.
        Assert.Equal(("", 0f), (card.text.text, card.canvasGroup.alpha));
        Engine.Run(0.7f);
        // By 1.6 s the card is fully visible and Forest has finished typing.
        Assert.Equal(("Forest", 1f, false), (card.text.text, card.canvasGroup.alpha, card.typewriter.isShowingText));
        Engine.Run(1.3f);
        // At 2.9 s the card is still up, while 3 s was passed to DisplayCard.
        Assert.True(card.gameObject.activeSelf);
        Engine.Run(0.2f);
        // By 3.1 s the card has cleared its text and deactivated.
        Assert.Equal(("", false), (card.text.text, card.gameObject.activeSelf));
    }

    [Fact]
    public void MENU17_MenuClawGag()
    {
        var gm = Game();
        var menus = gm.ui.menus;
        Player(gm);
        int finished = 0;
        var claw = Make<MenuClaw>(c =>
        {
            c.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            c.sceneStuff = Make<SpecialSceneStuff>();
            c.menu = Prefabs.Child(null, "3D Menu").transform;
            c.horizontalBone = Prefabs.Child(c.transform, "Arm").transform;
            c.verticalBone = Prefabs.Child(c.horizontalBone, "Rope").transform;
            c.clawBone1 = Prefabs.Child(c.verticalBone, "Finger 1").transform;
            c.clawBone2 = Prefabs.Child(c.verticalBone, "Finger 2").transform;
            c.aud = c.gameObject.AddComponent<AudioSource>();
            // Menu start distance given to the claw; the claw's behaviour over time is asserted
            // below.
            c.menuStartDist = 5;
            c.onFinished.AddListener(() => finished++);
        });
        Engine.Step(3);
        InputAction.Press("Gameplay/Menu");
        Engine.Run(0.5f);
        // Without the flag, Menu opens the plain pause menu: time stops and no special action
        // begins.
        Assert.Equal((0f, false), (Time.timeScale, gm.doingSpecialAction));
        InputAction.Release("Gameplay/Menu");
        InputAction.Press("Gameplay/Menu");
        InputAction.Release("Gameplay/Menu");
        // A second press closes the plain menu before the flag is set.
        Engine.Run(0.5f);
        gm.SetBool("gaveFrenkFirstTriangles", true);
        InputAction.Press("Gameplay/Menu");
        Engine.Run(0.5f);
        // With the flag set, Menu starts the claw instead. Time keeps running, the menu counts as
        // open and the special action begins, but the flat panel stays hidden.
        Assert.Equal((1f, true, true, false), (Time.timeScale, menus.IsOpen(), gm.doingSpecialAction, menus.rect.gameObject.activeSelf));
        InputAction.Release("Gameplay/Menu");
        InputAction.Press("Gameplay/Menu");
        Engine.Run(6.8f);
        // After a further press, onFinished has not fired 6.8 s later.
        Assert.Equal(0, finished);
        Engine.Run(0.2f);
        // By 7.0 s it has fired once, the 3D menu hangs from the rope bone and the special action
        // is over.
        Assert.Equal((1, claw.verticalBone, false), (finished, claw.menu.parent, gm.doingSpecialAction));
        claw.Return();
        Engine.Run(5.5f);
        // Return unparents the menu within 5.5 s.
        Assert.Null(claw.menu.parent);
        // The pause menu ends closed and inactive while the game stays blocked, and onFinished
        // does not fire again.
        Assert.Equal((false, true, false, 1), (menus.IsOpen(), gm.GetBlock(), menus.gameObject.activeSelf, finished));
    }

    [Fact]
    public void MENU18_DemoEndScreen()
    {
        var gm = Game();
        // With addressables on, the title scene is reached through the AssetReference stored in
        // the shared data.
        gm.useAddressables = true;
        gm.sharedData.scenes["mainMenu"] = new AssetReference("mainMenu");
        Engine.RegisterScene("mainMenu", () => { });
        var menu = Make<DemoEndMenu>(m => m.defaultSelect = Prefabs.Add<Button>(m.transform, "Wishlist", true));
        // The demo end menu focuses its default button as soon as it is made.
        Assert.Equal(menu.defaultSelect.gameObject, Selected);
        menu.Wishlist();
        Assert.Equal(Store, Application.openedURLs.Single());
        menu.ToMainMenu();
        Engine.Step();
        // One step is enough for the addressable load to make the title scene active.
        Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MENU19_MirrorAUiRect()
    {
        var source = (RectTransform)Prefabs.Child(null, "Source", true).transform;
        var copy = Prefabs.Add<CopyRect>(null, "Copy", true);
        var dest = (RectTransform)copy.transform;
        (copy.source, dest.pivot) = (source, Vector2.zero);
        // Two passes with different values show that the copy follows changes every frame, not
        // just once.
        for (int i = 1; i <= 2; i++)
        {
            (source.anchoredPosition, source.sizeDelta) = (new Vector2(10 * i, 20), new Vector2(30, 40 * i));
            Engine.Step();
            Assert.Equal((source.anchoredPosition, source.sizeDelta), (dest.anchoredPosition, dest.sizeDelta));
        }
    }

    [Fact]
    public void MENU20_DropdownReadout()
    {
        var sample = Make<DropdownSample>(s =>
        {
            Prefabs.Set(s, "text", Prefabs.Add<TextMeshProUGUI>(s.transform, "Text", true));
            foreach (var name in new[] { "dropdownWithoutPlaceholder", "dropdownWithPlaceholder" })
            {
                var d = Prefabs.Add<TMP_Dropdown>(s.transform, name, true);
                d.options.AddRange(new[] { "a", "b", "c" }.Select(o => new TMP_Dropdown.OptionData(o)));
                Prefabs.Set(s, name, d);
            }
        });
        // The second dropdown is the one that gets the placeholder.
        var with = sample.GetComponentsInChildren<TMP_Dropdown>()[1];
        with.placeholder = Prefabs.Add<TextMeshProUGUI>(with.transform, "Placeholder", true);
        with.value = 2;
        sample.OnButtonClick();
        var text = sample.GetComponentInChildren<TextMeshProUGUI>();
        // The readout lists the first dropdown's value, 0, and the second's, 2.
        Assert.Equal("Selected values:\n0 - 2", text.text);
        with.value = -1;
        sample.OnButtonClick();
        // A value of -1 on the placeholder dropdown counts as no selection, so the readout shows
        // an error instead of values.
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
