/*
 * Builds the menu pieces in code: icon buttons, the settings page, the main menu scene with its
 * loader, the save row template and the loading screen. Screens are built inactive and switched on
 * once every field and button listener is in place. The main menu's settings page reuses the mixer
 * of the running GameManager, so that manager must exist before MainMenuScene runs.
 */
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

public static partial class Prefabs
{
    /// <summary>
    /// A menu button with an icon and a text label that shows while it is selected.
    /// </summary>
    public static IconButton Button(Transform parent, string label)
    {
        // The object is named after its label text.
        var button = Add<IconButton>(parent, label, true);
        button.icon = Child(button.transform, "Icon", true).transform;
        var text = Add<TextMeshProUGUI>(button.transform, "Label", true);
        text.SetText(label);
        button.label = text.gameObject;
        // Hidden until the button is selected.
        button.label.SetActive(false);
        return button;
    }

    public static SettingsMenu Settings(Transform parent, UnityEngine.Audio.AudioMixer mixer)
    {
        var settings = Add<SettingsMenu>(parent, "Settings", true);
        settings.canvasGroup = settings.gameObject.AddComponent<CanvasGroup>();
        settings.audioMixer = mixer;
        settings.musicSlider = Add<Slider>(settings.transform, "Music", true);
        settings.sfxSlider = Add<Slider>(settings.transform, "Sfx", true);
        settings.uiSlider = Add<Slider>(settings.transform, "Ui", true);
        settings.cameraShake = Add<Slider>(settings.transform, "Camera Shake", true);
        settings.forceGlyphs = Add<Toggle>(settings.transform, "Force Glyphs", true);
        settings.glyphOption = Add<TMP_Dropdown>(settings.transform, "Glyphs", true);
        // Option 0 is keyboard and option 1 is gamepad.
        settings.glyphOption.options.Add(new TMP_Dropdown.OptionData("Keyboard"));
        settings.glyphOption.options.Add(new TMP_Dropdown.OptionData("Gamepad"));
        // The music slider is selected first when the page opens.
        settings.defaultSelected = settings.musicSlider;
        return settings;
    }

    /// <summary>
    /// The main menu scene: a GameManagerLoader that loads the GameManager prefab registered under
    /// "GameManager", and the title screens.
    /// </summary>
    public static void MainMenuScene()
    {
        var loaderObject = new GameObject("GameManagerLoader");
        // Stays inactive until the private gameManager reference and the test fields are set, so
        // the loader does not wake without them.
        loaderObject.SetActive(false);
        var loader = loaderObject.AddComponent<GameManagerLoader>();
        // The key "GameManager" must be the one the GameManager prefab is registered under.
        Set(loader, "gameManager", new AssetReferenceGameObject("GameManager"));
        // An empty test name and an empty test party.
        loader.testName = "";
        loader.testParty = new CharacterProfile[0];
        loaderObject.SetActive(true);

        var canvas = new GameObject("Main Menu", typeof(RectTransform));
        canvas.SetActive(false);
        var t = canvas.transform;
        var menu = canvas.AddComponent<MainMenu>();
        menu.firstScreen = (RectTransform)Child(t, "First Screen", true).transform;
        menu.continueBtn = Button(menu.firstScreen, "Continue");
        // Listeners go on IconButton's onPress, the event these buttons raise.
        menu.continueBtn.GetComponent<IconButton>().onPress.AddListener(menu.ChooseContinue);
        menu.startBtn = Button(menu.firstScreen, "New Game");
        menu.startBtn.GetComponent<IconButton>().onPress.AddListener(menu.NewGame);
        Button(menu.firstScreen, "Credits").onPress.AddListener(menu.Credits);
        Button(menu.firstScreen, "Settings").onPress.AddListener(menu.Settings);
        Button(menu.firstScreen, "Quit").onPress.AddListener(menu.QuitGame);

        menu.fileSelectScreen = (RectTransform)Child(t, "File Select", true).transform;
        menu.nameListScroll = Add<ScrollRect>(menu.fileSelectScreen, "Scroll", true);
        // The same RectTransform serves as the scroll content and as the list the save rows go
        // into.
        menu.saveFileList = menu.nameListScroll.content = (RectTransform)Child(menu.nameListScroll.transform, "Content", true).transform;
        menu.saveSelectListItemPrefab = SaveRow();

        menu.fileDetailsScreen = (RectTransform)Child(t, "File Details", true).transform;
        menu.detailsName = Add<TextMeshProUGUI>(menu.fileDetailsScreen, "Name", true);
        menu.detailsTime = Add<TextMeshProUGUI>(menu.fileDetailsScreen, "Time", true);
        menu.detailsChapter = Add<TextMeshProUGUI>(menu.fileDetailsScreen, "Chapter", true);
        menu.detailsContinueBtn = Button(menu.fileDetailsScreen, "Continue");
        menu.detailsContinueBtn.GetComponent<IconButton>().onPress.AddListener(menu.ContinueFile);
        Button(menu.fileDetailsScreen, "Delete").onPress.AddListener(menu.DeleteFile);

        menu.creditsScreen = (RectTransform)Child(t, "Credits", true).transform;
        menu.creditsBackBtn = Button(menu.creditsScreen, "Back");
        menu.creditsBackBtn.GetComponent<IconButton>().onPress.AddListener(menu.FirstScreen);

        // GameManager.instance must be set by now, or reading its mixer throws.
        menu.settingsScreen = Settings(t, LORMEZA.GameManager.instance.musicPlayer.mixer);
        menu.settingsBackBtn = Button(menu.settingsScreen.transform, "Back");
        menu.settingsBackBtn.GetComponent<IconButton>().onPress.AddListener(menu.FirstScreen);
        canvas.SetActive(true);
    }

    static SaveSelectListItem SaveRow()
    {
        var row = new GameObject("Save Row", typeof(RectTransform));
        // The template stays inactive; it is an asset, not a live row.
        row.SetActive(false);
        var item = row.AddComponent<SaveSelectListItem>();
        item.rectTransform = (RectTransform)row.transform;
        item.button = row.AddComponent<IconButton>();
        item.button.icon = Child(row.transform, "Icon", true).transform;
        item.nameLabel = Add<TextMeshProUGUI>(row.transform, "Name", true);
        Engine.MakeAsset(row);
        return item;
    }

    /// <summary>
    /// The boot scene: the loading screen that downloads the main menu's dependencies and loads it.
    /// </summary>
    public static LoadingScreen LoadingScene(params string[] tips)
    {
        var go = new GameObject("Loading Screen", typeof(RectTransform));
        go.SetActive(false);
        var screen = go.AddComponent<LoadingScreen>();
        // The main menu scene is referenced by the key "mainMenu".
        screen.mainMenuScene = new AssetReference("mainMenu");
        screen.percent = Add<TextMeshProUGUI>(go.transform, "Percent", true);
        screen.progressBar = Add<Image>(go.transform, "Progress Bar", true);
        screen.messageDisplay = Add<TextMeshProUGUI>(go.transform, "Tip", true);
        // The tips come from the arguments, and a call with none gives an empty array.
        screen.progressMessages = tips;
        go.SetActive(true);
        return screen;
    }
}
