/*
 * Builds, in code, the GameManager prefab with every reference it needs, plus the UI canvas,
 * settings page and death timeline under it. Helpers make child objects, add components, create
 * named ScriptableObject assets and set private serialized fields by reflection. Objects are built
 * inactive, so components added to them do not wake before their fields are wired. Each finished
 * prefab root is passed to Engine.MakeAsset.
 */
using System;
using System.IO;
using System.Linq;
using Cinemachine;
using LORMEZA;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Yarn.Unity;

/// <summary>
/// The host's part: what the editor would hold as prefabs and assets, built in code. Tests use the
/// same prefabs.
/// </summary>
public static partial class Prefabs
{
    public static GameObject Child(Transform parent, string name, bool ui = false)
    {
        // UI objects get a RectTransform at creation instead of a plain Transform, since UI layout
        // needs one.
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // worldPositionStays false keeps the local position, rotation and scale at their defaults
        // under the parent. A null parent leaves the object at the scene root.
        go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(Transform parent, string name, bool ui = false) where T : Component => Child(parent, name, ui).AddComponent<T>();

    /// <summary>
    /// Sets a private serialized field, as the inspector would.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // Walks up the type hierarchy, because a private field declared on a base class is not
        // found through the derived type. DeclaredOnly limits each lookup to one level.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var f = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        // Thrown when no class in the chain declares the field.
        throw new MissingFieldException(field);
    }

    public static T Asset<T>(string name) where T : ScriptableObject
    {
        // Created in memory rather than loaded, and named so it can be recognised.
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    public static string[] DialogueFiles()
        => Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Dialogue"), "*.yarn").Select(File.ReadAllText).ToArray();

    /// <summary>
    /// The GameManager prefab that GameManagerLoader loads: the manager with its dialogue runner,
    /// music, achievements, cameras and the UI canvas the main menu path uses.
    /// </summary>
    public static GameObject GameManager(SharedData sharedData = null)
    {
        var root = new GameObject("GameManager");
        // Inactive while building, so the components' Awake and Start do not run before their
        // references are set.
        root.SetActive(false);
        var t = root.transform;
        var gm = root.AddComponent<GameManager>();
        // Without a given SharedData, a fresh empty asset is used.
        gm.sharedData = sharedData ?? Asset<SharedData>("SharedData");

        // The runner's variables live in memory, so they only reach disk through GameManager.Save.
        root.AddComponent<InMemoryVariableStorage>();
        gm.dialogueRunner = root.AddComponent<DialogueRunner>();
        gm.dialogueRunner.yarnProject = YarnProject.FromText(DialogueFiles());
        gm.dialogueRunner.variableStorage = root.GetComponent<InMemoryVariableStorage>();

        gm.achievementManager = root.AddComponent<AchievementsManager>();
        gm.achievementManager.achievementPos = t;
        // One id per achievement type, each equal to the enum value's name.
        foreach (AchievementType a in Enum.GetValues(typeof(AchievementType)))
            gm.achievementManager.steamAchievementId.Add(a, a.ToString());
        // An empty array rather than null.
        gm.achievementManager.weirdItems = new Item[0];

        gm.eventSystem = root.AddComponent<EventSystem>();
        gm.confirmSound = Add<AudioSource>(t, "Confirm Sound");
        gm.navSound = Add<AudioSource>(t, "Nav Sound");

        var music = gm.musicPlayer = Add<MusicPlayer>(t, "Music");
        // The music object gets two sources plus low-pass and distortion filters. The mixer is
        // shared with both settings pages.
        music.mixer = new AudioMixer { name = "Mixer" };
        music.source1 = music.gameObject.AddComponent<AudioSource>();
        music.source2 = music.gameObject.AddComponent<AudioSource>();
        music.filter = music.gameObject.AddComponent<AudioLowPassFilter>();
        music.distortion = music.gameObject.AddComponent<AudioDistortionFilter>();

        var cam = Add<Camera>(t, "Main Camera");
        // The MainCamera tag is what Camera.main looks for.
        cam.tag = "MainCamera";
        gm.cineBrain = cam.gameObject.AddComponent<CinemachineBrain>();
        gm.mainVirtualCam = Add<CinemachineVirtualCamera>(t, "Gameplay Camera");
        // With gameplay at 10 and close-up at 9, the gameplay camera starts live. CloseUp raises
        // another camera to 11, and CameraTo to 12.
        gm.mainVirtualCam.Priority = 10;
        gm.mainVirtualCam.gameObject.AddComponent<CinemachineFramingTransposer>();
        gm.mainVirtualCam.gameObject.AddComponent<CinemachineConfiner>();
        gm.impulseListener = gm.mainVirtualCam.gameObject.AddComponent<CinemachineImpulseListener>();
        gm.closeUpCam = Add<CinemachineVirtualCamera>(t, "Close-up Camera");
        gm.closeUpCam.Priority = 9;

        gm.mainPostProcess = Add<Volume>(t, "Post Process");
        gm.mainPostProcess.profile = Asset<VolumeProfile>("Profile");
        // The profile holds a depth of field override.
        gm.mainPostProcess.profile.components.Add(Asset<DepthOfField>("Depth Of Field"));
        gm.shaker = Add<MMF_Player>(t, "Shaker");

        gm.ui = UI(t, music.mixer);
        gm.deathTimeline = DeathTimeline(t);

        Engine.MakeAsset(root);
        return root;
    }

    static UI UI(Transform parent, AudioMixer mixer)
    {
        var canvas = Add<Canvas>(parent, "UI", true);
        var rect = (RectTransform)canvas.transform;
        // The canvas is sized to the screen at build time.
        rect.sizeDelta = new Vector2(Screen.width, Screen.height);
        var t = canvas.transform;
        var ui = canvas.gameObject.AddComponent<UI>();

        ui.hud = Add<CanvasGroup>(t, "HUD", true);
        ui.heartContainer = Add<HeartContainer>(ui.hud.transform, "Hearts", true);
        // The heart prefab has no parent and becomes an asset of its own.
        ui.heartContainer.heartPrefab = Add<Image>(null, "Heart", true);
        Engine.MakeAsset(ui.heartContainer.heartPrefab.gameObject);
        ui.heartContainer.fullHeart = new Sprite { name = "Full Heart" };
        ui.heartContainer.emptyHeart = new Sprite { name = "Empty Heart" };

        ui.moneyUI = Add<CanvasGroup>(t, "Money", true);
        ui.moneyText = Add<TextMeshProUGUI>(ui.moneyUI.transform, "Money Text", true);
        ui.moneyGLabel = Add<TextMeshProUGUI>(ui.moneyUI.transform, "G Label", true);
        ui.gDestination = (RectTransform)ui.moneyGLabel.transform;
        ui.aud = ui.moneyUI.gameObject.AddComponent<AudioSource>();
        ui.gColor = Color.green;

        ui.interactPrompt = Add<InteractPrompt>(t, "Interact Prompt", true);
        ui.interactPrompt.canvas = canvas;
        ui.interactPrompt.label = Add<TextMeshProUGUI>(ui.interactPrompt.transform, "Label", true);
        ui.interactPrompt.gameObject.SetActive(false);

        var map = ui.buttonMap = Add<ButtonMap>(ui.hud.transform, "Button Map", true);
        map.actionBtn = Add<TextMeshProUGUI>(map.transform, "Action", true);
        // Seven ability labels, named Ability 1 to Ability 7, since Range(1, 7) yields 1 through
        // 7.
        map.abilityBtns = Enumerable.Range(1, 7).Select(i => Add<TextMeshProUGUI>(map.transform, "Ability " + i, true)).ToArray();
        var gamepad = Child(map.transform, "Gamepad Layout").transform;
        // The gamepad layout sits 100 units below the keyboard one, so the action button has two
        // distinct positions.
        gamepad.position = new Vector3(0, -100, 0);
        map.movingElements = new[] { new ButtonMapElement { ob = map.actionBtn.transform, KeyboardPos = Child(map.transform, "Keyboard Layout").transform, GamepadPos = gamepad } };

        var menus = ui.menus = Add<Menus>(t, "Menus", true);
        var panel = menus.rect = (RectTransform)Child(menus.transform, "Panel", true).transform;
        // The panel starts at its closed position, 400 units to the left.
        panel.anchoredPosition = menus.closedPosition = new Vector2(-400, 0);
        menus.defaultButton = Button(panel, "Resume");
        menus.defaultButton.GetComponent<IconButton>().onPress.AddListener(ui.CloseMenus);
        var mapPage = Add<MapMenu>(menus.transform, "Map Page", true);
        mapPage.canvasGroup = mapPage.gameObject.AddComponent<CanvasGroup>();
        mapPage.canvasGroup.alpha = 0;
        mapPage.defaultSelected = Add<Button>(mapPage.transform, "Back", true);
        menus.submenus = new SubMenu[] { mapPage };
        var mapBtn = Button(panel, "Map");
        // Index 0 must match mapPage's place in submenus.
        mapBtn.onPress.AddListener(() => menus.OpenSubMenu(0));
        menus.subMenuBtns = new Selectable[] { mapBtn };
        var quit = Button(panel, "Quit");
        quit.onPress.AddListener(ui.Quit);
        menus.otherBtns = new Selectable[] { quit };
        ui.quitBtn = quit.gameObject;

        var card = ui.areaCard = Add<AreaCard>(t, "Area Card", true);
        card.text = card.gameObject.AddComponent<TextMeshProUGUI>();
        card.typewriter = card.gameObject.AddComponent<Febucci.UI.Core.TypewriterCore>();
        card.canvasGroup = card.gameObject.AddComponent<CanvasGroup>();
        // The area card starts hidden.
        card.gameObject.SetActive(false);

        ui.settings = Settings(t, mixer);
        ui.settings.gameObject.SetActive(false);
        return ui;
    }

    static DeathTimeline DeathTimeline(Transform parent)
    {
        var timeline = Add<DeathTimeline>(parent, "Death Timeline");
        timeline.lr = timeline.gameObject.AddComponent<LineRenderer>();
        // The line has four points.
        timeline.lr.positionCount = 4;
        timeline.cam = Add<Camera>(timeline.transform, "Death Camera");
        timeline.cam.orthographic = true;
        var feature = Asset<FullScreenPassRendererFeature>("Death");
        feature.passMaterial = new Material { name = "Death Mask" };
        var data = Asset<UniversalRendererData>("Renderer");
        data.rendererFeatures.Add(feature);
        // rendererData and deathFeatureName are private, so they are set by reflection. The
        // feature's asset name and deathFeatureName are the same string.
        Set(timeline, "rendererData", data);
        Set(timeline, "deathFeatureName", "Death");
        timeline.gameObject.SetActive(false);
        return timeline;
    }
}
