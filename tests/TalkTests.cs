/*
 * Runs Yarn dialogue through the game's runner into the dialogue views and checks what a player
 * sees: bubble placement beside a speaker's head, line tags, censored words, choices, timed side
 * bubbles, shaking text, bottom narration, and the older world-space bubbles, signs and voice
 * studio. Gm loads a one-node project named T, Speech adds the view and its bubbles to the UI
 * canvas, and Npc places speakers. Begin steps once before StartDialogue so the scene's components
 * have started. The fields are filled per test, and xUnit makes a new instance of the class for
 * every test, so they never carry over.
 */
using System.Globalization;
using System.Linq;
using Febucci.UI;
using Febucci.UI.Core;
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Yarn.Unity;
using Object = UnityEngine.Object;

// Dialogue: the views the runner hands lines to, and the older bubbles and signs. The host's part is the continue
// button (YarnSpeechBubble.OnContinueClicked), the menu input, and the layout a layout group would do.
public class TalkTests : EngineTest
{
    GameManager gm;
    YarnSpeechBubble view;
    SpeechBubbleUI bubble;
    TextMeshProUGUI line;
    CanvasGroup group;

    // The manager with node T holding the given yarn body.
    void Gm(string body)
    {
        gm = Game();
        // The body becomes node T; a body holding its own === and title lines adds further nodes,
        // as TALK11 does for A and B.
        gm.dialogueRunner.yarnProject = YarnProject.FromText("title: T\n---\n" + body + "\n===");
    }

    // The speech bubble view on the UI canvas, with a timed-bubble prefab like its main bubble.
    void Speech(string body)
    {
        Gm(body);
        var canvas = gm.ui.transform;
        // The first bubble, made with no parent, becomes the timed-bubble prefab asset; the second
        // sits on the canvas as the view's main bubble.
        var prefab = Bubble(null);
        bubble = Bubble(canvas);
        line = (TextMeshProUGUI)bubble.typewriter.GetComponent<TMP_Text>();
        group = bubble.GetComponent<CanvasGroup>();
        view = Make<YarnSpeechBubble>(v => { v.mainBubble = bubble; v.timedBubblePrefab = prefab; }, canvas);
        gm.dialogueRunner.SetDialogueViews(new DialogueViewBase[] { view });
    }

    static T Asset<T>(T c) where T : Component { Engine.MakeAsset(c.gameObject); return c; }
    static RectTransform Rect(Transform parent, string name) => (RectTransform)Prefabs.Child(parent, name, true).transform;

    SpeechBubbleUI Bubble(Transform parent)
    {
        var go = new GameObject("Bubble", typeof(RectTransform));
        // The object starts inactive so no lifecycle code runs on the bubble until every reference
        // below is set.
        go.SetActive(false);
        var t = go.transform;
        var b = go.AddComponent<SpeechBubbleUI>();
        b.canvas = gm.ui.GetComponent<Canvas>();
        b.handleImage = (b.handle = Rect(t, "Handle")).gameObject.AddComponent<Image>();
        b.handleForeImage = (b.handleFore = Rect(t, "HandleFore")).gameObject.AddComponent<Image>();
        b.background = (b.textBox = Rect(t, "Box")).gameObject.AddComponent<Image>();
        b.layoutGroup = b.textBox.gameObject.AddComponent<VerticalLayoutGroup>();
        var text = Prefabs.Add<TextMeshProUGUI>(b.textBox, "Line", true);
        b.typewriter = text.gameObject.AddComponent<TypewriterCore>();
        b.textAnimator = text.gameObject.AddComponent<TextAnimator_TMP>();
        b.nameTextInBox = Prefabs.Add<TextMeshProUGUI>(b.textBox, "Name", true);
        b.censorHolder = Rect(b.textBox, "Censors");
        b.censorPrefab = Asset(Prefabs.Add<Censor>(null, "Censor", true));
        b.censorPrefab.textbox = Prefabs.Add<TextMeshProUGUI>(b.censorPrefab.transform, "Text", true);
        b.optionText = Asset(Prefabs.Add<TextMeshProUGUI>(null, "Option", true));
        b.optionDivider = Asset(Rect(null, "Divider"));
        b.selectBg = Asset(Prefabs.Add<Image>(null, "Select", true));
        b.aud = go.AddComponent<AudioSource>();
        b.normalBg = new Sprite { name = "normal" };
        b.yellBg1 = new Sprite { name = "yell1" };
        b.yellBg2 = new Sprite { name = "yell2" };
        b.thinkBg = new Sprite { name = "think" };
        // canvasGroup and lineText are assigned by name through Prefabs.Set instead of as public
        // fields.
        Prefabs.Set(b, "canvasGroup", go.AddComponent<CanvasGroup>());
        Prefabs.Set(b, "lineText", text);
        // A prefab stays an inactive asset; a live bubble is parented without keeping its world
        // position and only then activated.
        if (parent == null) Engine.MakeAsset(go);
        else { t.SetParent(parent, false); go.SetActive(true); }
        return b;
    }

    // An NPC from the prefab, its head 10 in front of the camera.
    static Chara Npc(string name, float x = 0, VoiceSet voice = null)
    {
        var profile = Prefabs.Asset<CharacterProfile>(name);
        profile.charaName = name;
        profile.voice = voice;
        var chara = Object.Instantiate(Prefabs.Npc(profile)).GetComponent<Chara>();
        chara.transform.position = new Vector3(x, -1, 10);
        return chara;
    }

    void Begin()
    {
        // One step first so the view, bubbles and speakers have started before the runner hands
        // over the first line.
        Engine.Step();
        gm.dialogueRunner.StartDialogue("T");
    }

    static bool Is(Component c, string state) => c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    /// <summary>
    /// Head is the speaker's head in screen pixels; Box turns the box's canvas-centred anchored
    /// position into the same pixel frame by adding half of 1920×1080.
    /// </summary>
    static Vector2 Head(Chara c) => Camera.main.WorldToScreenPoint(c.transform.TransformPoint(c.headPos));
    Vector2 Box => bubble.textBox.anchoredPosition + new Vector2(960, 540);

    [Fact]
    public void TALK1_SpokenLineInASpeechBubble()
    {
        Speech("Bob: Hi there");
        var bob = Npc("BOB");
        gm.cancelAnims = false; // so only the cleared `speaking` ends the talk emote
        Begin();
        Engine.Run(1);
        // Speaking unlocks the speaker's bio and plays the talk emote; the box sits left of and
        // above the head, and plain text makes no censors.
        Assert.Contains("BOB", gm.playerData.biosUnlocked);
        Assert.True(Is(bob, "talk"));
        Assert.Equal(("Hi there", "BOB"), (line.text, bubble.nameTextInBox.text));
        Assert.True(Box.x < Head(bob).x && Box.y > Head(bob).y);
        Assert.Equal(0, bubble.censorHolder.childCount);

        // The continue press plays one confirm sound; ten steps later the bubble has faded to 0,
        // the emote is back to Idle and the one-line node has ended.
        view.OnContinueClicked();
        Assert.Single(gm.confirmSound.playedClips);
        Engine.Step(10);
        Assert.Equal(0, group.alpha);
        Assert.True(Is(bob, "Idle"));
        Assert.False(gm.dialogueRunner.IsDialogueRunning);
    }

    [Fact]
    public void TALK1_NarrationAndCancelledLinesFinishAtOnce()
    {
        Speech("Just narration\nBOB: skipped");
        // With cancelingDialogue set every line finishes at once, so both lines pass and the
        // dialogue ends inside StartDialogue with the bubble hidden.
        gm.cancelingDialogue = true;
        gm.dialogueRunner.StartDialogue("T");
        Assert.False(gm.dialogueRunner.IsDialogueRunning);
        Assert.Equal(0, group.alpha);
    }

    [Fact]
    public void TALK2_LineTags()
    {
        Speech("BOB: Hey! #yell #money #unbound #anim:wave #close #voice:hey\nBOB: hmm #thoughtCloud #interrupt #anim:none #voice:zzz\nBOB: mm #interrupt\n<<seen>>\nBOB: ok");
        // The voice set maps only "hey", so #voice:zzz on the second line finds no clip.
        var hey = new AudioClip { name = "hey" };
        var voice = Prefabs.Asset<VoiceSet>("Voice");
        Prefabs.Set(voice, "clips", new GenericDictionary<string, AudioClip> { { "hey", hey } });
        var bob = Npc("BOB", -9.5f, voice);
        (bool, bool) seen = default; // at <<seen>>: the talk emote ended with `speaking`, the name label is back
        gm.dialogueRunner.AddCommandHandler("seen", () => seen = (Is(bob, "Idle"), bob.nameText.gameObject.activeSelf));
        gm.ui.moneyUI.alpha = 0;
        Begin();
        Engine.Run(1);
        var bg = bubble.background.sprite;
        Engine.Run(0.3f);
        // The two samples 0.3 s apart are sorted by name because #yell alternates yellBg1 and
        // yellBg2 and either may come first.
        Assert.Equal(new[] { bubble.yellBg1, bubble.yellBg2 }, new[] { bg, bubble.background.sprite }.OrderBy(s => s.name));
        // #money shows the money UI, #unbound lets the box pass the left edge for a speaker at x
        // -9.5, #anim:wave plays that emote, and #close puts the close-up camera on the speaker
        // above the main one.
        Assert.Equal(1, gm.ui.moneyUI.alpha);
        Assert.True(Box.x - 50 < 0); // unbound: left past the screen edge
        Assert.True(Is(bob, "wave"));
        Assert.Equal(bob.transform, gm.closeUpCam.Follow);
        Assert.True(gm.closeUpCam.Priority > gm.mainVirtualCam.Priority);
        Assert.Equal(new[] { hey }, bubble.aud.playedClips);

        view.OnContinueClicked();
        Engine.Step(15);
        // The #thoughtCloud line uses thinkBg, and #anim:none returns the emote to Idle.
        Assert.Equal(bubble.thinkBg, bubble.background.sprite);
        Assert.True(Is(bob, "Idle"));
        Engine.Run(2);
        Assert.Equal("ok", line.text); // the thought and "mm" ended themselves and were dismissed
        Assert.Equal((true, true), seen);
        // Three confirm sounds by the time "ok" shows, one for each line before it; the final line
        // brings the talk emote back.
        Assert.Equal(3, gm.confirmSound.playedClips.Count);
        Assert.True(Is(bob, "talk"));
        Assert.Equal(new[] { hey }, bubble.aud.playedClips); // zzz has no clip
    }

    [Fact]
    public void TALK3_CensoredWords()
    {
        // The |c:xy| markup becomes a censor over "xy"; the shown line keeps the characters around
        // it and drops both the markup and the word.
        Speech("BOB: abcdefghijklmnopqrstuvwxyz0123456789|c:xy|!");
        Npc("BOB");
        Begin();
        Engine.Run(1);
        Assert.Equal("abcdefghijklmnopqrstuvwxyz0123456789!", line.text);
        // The censor starts hidden and shows only once the typewriter has passed character index
        // 34.
        var censor = bubble.censorHolder.GetComponentInChildren<Censor>(true);
        Assert.Equal("xy", censor.textbox.text);
        Assert.False(censor.gameObject.activeSelf);
        Assert.True(bubble.textAnimator.latestCharacterShown.index < 34);
        // While the line is still typing, the music mixer's Pitch parameter reads below 1.
        Assert.True(gm.musicPlayer.mixer.GetFloat("Pitch", out var pitch) && pitch < 1);
        Engine.Run(1);
        Assert.True(censor.gameObject.activeSelf);
        Assert.True(bubble.textAnimator.latestCharacterShown.index >= 34);
    }

    [Fact]
    public void TALK4_DialogueChoices()
    {
        // $no is unset, so option b's condition fails and only a and c are shown, with one divider
        // between them.
        Speech("-> a\n-> b <<if $no>>\n-> c\n    BOB: chose c");
        Npc("BOB");
        // The player here has no name label, and choosing must still work.
        Object.Instantiate(Prefabs.Player()).GetComponent<Chara>().nameText = null; // a player without a name label
        Begin();
        Engine.Run(0.5f);
        var options = bubble.textBox.GetComponentsInChildren<TextMeshProUGUI>().Where(o => o.name.StartsWith("Option")).ToArray();
        Assert.Equal(new[] { "a", "c" }, options.Select(o => o.text));
        Assert.Single(bubble.textBox.GetComponentsInChildren<RectTransform>(), d => d.name.StartsWith("Divider"));
        var highlight = bubble.GetComponentsInChildren<Image>().Single(i => i.name.StartsWith("Select"));
        options[1].rectTransform.anchoredPosition = new Vector2(0, -30); // the layout group's part
        var y = highlight.rectTransform.anchoredPosition.y;
        // Navigating down moves the highlight to option c's height, 30 lower, and plays one nav
        // sound.
        InputAction.SetValue("Menu/Navigation", Vector2.down);
        Engine.Step();
        Assert.Equal(y - 30, highlight.rectTransform.anchoredPosition.y);
        Assert.Single(gm.navSound.playedClips);
        InputAction.SetValue("Menu/Navigation", Vector2.zero);
        // Select picks c: the option texts and highlight are destroyed and c's reply line shows.
        InputAction.Press("Menu/Select");
        Engine.Run(1);
        Assert.True(options[0] == null && highlight == null);
        Assert.Equal("chose c", line.text);

        view.OnContinueClicked(); // eaten: the press that chose
        Engine.Step(5);
        Assert.True(gm.dialogueRunner.IsDialogueRunning);
        view.OnContinueClicked();
        Engine.Step(5);
        Assert.False(gm.dialogueRunner.IsDialogueRunning);
    }

    [Fact]
    public void TALK5_TimedSideBubbles()
    {
        // Under de-DE the decimal separator is a comma, so #sim:1.5 must still be read as 1.5 s
        // regardless of the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma decimal separator
        Speech("AMY: psst #sim:1.5\nBOB: hi\nAMY: wait #sim:9\nBOB: bye #clearSim");
        Npc("AMY", -3);
        Npc("BOB", 3);
        Engine.Step();
        int Bubbles() => Object.FindObjectsByType<SpeechBubbleUI>(FindObjectsSortMode.None).Length;
        gm.dialogueRunner.StartDialogue("T");
        Assert.Equal(2, Bubbles()); // the side bubble called back at once: "hi" is already in the main one
        Engine.Run(1);
        Assert.Equal((2, "hi"), (Bubbles(), line.text));
        // AMY's side bubble is still up at 1 s and gone by 3 s, after its 1.5 s.
        Engine.Run(2);
        Assert.Equal(1, Bubbles());
        view.OnContinueClicked(); // "wait" gets a side bubble, "bye" clears it
        Engine.Step(10);
        Assert.Equal(1, Bubbles());
        Engine.Run(1);
        Assert.Equal("bye", line.text);
    }

    [Fact]
    public void TALK6_ShakingText()
    {
        // Only "there" is shaken: characters 0 to 2, "hi ", keep their first vertex on the glyph's
        // bottom-left and do not move, while 3 to 7 are displaced and keep moving.
        Speech("BOB: hi [shake]there[/shake]");
        Npc("BOB");
        Begin();
        Engine.Run(1);
        var info = line.textInfo;
        // Each character is a quad of four vertices with bottom-left first, so vertex 4·i is
        // character i's bottom-left.
        var before = (Vector3[])info.meshInfo[0].vertices.Clone();
        Time.timeScale = 0; // real time keeps it going
        Engine.Step(7);
        var after = info.meshInfo[0].vertices;
        for (int i = 0; i < 8; i++)
        {
            Assert.Equal(i < 3, before[4 * i] == info.characterInfo[i].bottomLeft);
            Assert.Equal(i < 3, before[4 * i] == after[4 * i]);
        }
    }

    [Fact]
    public void TALK7_NarrationAtTheBottom()
    {
        // #closeItem aims the close-up camera at gm.activeItem, so the item is created before the
        // dialogue starts.
        Gm("You got it! #closeItem\nBOB: not mine");
        var text = Prefabs.Add<TextMeshProUGUI>(gm.ui.transform, "Bottom", true);
        var fade = text.gameObject.AddComponent<CanvasGroup>();
        int typed = 0;
        var onTyped = new UnityEvent();
        onTyped.AddListener(() => typed++);
        var bottom = Make<YarnBottomText>(b =>
        {
            b.typewriter = text.gameObject.AddComponent<TypewriterCore>();
            // The bottom view's fields are set by name: typing at 30 characters a second, an event
            // per typed character, and auto-advance once the line is held.
            foreach (var (field, value) in new (string, object)[] { ("canvasGroup", fade), ("lineText", text), ("useTypewriterEffect", true),
                ("onCharacterTyped", onTyped), ("typewriterEffectSpeed", 30f), ("autoAdvance", true) })
                Prefabs.Set(b, field, value);
        }, gm.ui.transform);
        gm.activeItem = new GameObject("Item");
        gm.dialogueRunner.SetDialogueViews(new DialogueViewBase[] { bottom });
        Time.timeScale = 0; // all of it runs on real time
        gm.dialogueRunner.StartDialogue("T");
        Engine.Step();
        // After one step the text is still invisible; 16 more steps fade it fully in before any
        // character is typed.
        Assert.Equal(0, fade.alpha);
        Assert.Equal(gm.activeItem.transform, gm.closeUpCam.Follow);
        Engine.Step(16);
        Assert.Equal((1f, 0), (fade.alpha, typed));
        Engine.Step(12); // 0.2 s at 30 a second
        Assert.InRange(typed, 5, 7);
        Engine.Step(60);
        // "You got it!" is eleven characters, all typed by now, and the runner waits while the
        // line is held.
        Assert.Equal(11, typed);
        Assert.True(gm.dialogueRunner.IsDialogueRunning);
        Engine.Step(20); // held 1 s, then dismissed; the speaker's line finishes at once
        Assert.False(gm.dialogueRunner.IsDialogueRunning);
        Assert.Equal(0, fade.alpha);
        Assert.Single(gm.confirmSound.playedClips);
        gm.dialogueRunner.StartDialogue("T");
        Engine.Step(6);
        bottom.UserRequestedViewAdvancement(); // a press in the fade-in shows the whole line
        Assert.Equal((1f, int.MaxValue), (fade.alpha, text.maxVisibleCharacters));
    }

    /// <summary>
    /// Builds the screen-space bubble on the canvas pointing at target, with its option and
    /// highlight prefabs kept as assets.
    /// </summary>
    SpeechBubbleNew NewBubble(Transform target, float angle = -30) => Make<SpeechBubbleNew>(n =>
    {
        n.canvas = gm.ui.GetComponent<Canvas>();
        n.target = target;
        n.defaultAngle = angle;
        n.handle = Rect(n.transform, "Handle");
        n.handleFore = Rect(n.transform, "HandleFore");
        n.textBox = Rect(n.transform, "Box");
        n.text = Prefabs.Add<TextMeshProUGUI>(n.textBox, "Text", true);
        n.optionText = Asset(Prefabs.Add<TextMeshProUGUI>(null, "Option", true));
        n.selectBg = Asset(Prefabs.Add<Image>(null, "Select", true));
    }, gm.ui.transform);

    [Fact]
    public void TALK8_ScreenSpeechBubble()
    {
        Gm("Hi");
        var target = new GameObject("Target").transform;
        target.position = new Vector3(0, 0, 10);
        var b = NewBubble(target);
        gm.dialogueRunner.SetDialogueViews(new DialogueViewBase[] { b });
        gm.dialogueRunner.StartDialogue("T");
        Engine.Step();
        Assert.Equal(100, b.textBox.sizeDelta.x); // "Hi" is narrower than minWidth
        // toBox is the box's offset from the target's screen point, both in canvas-centred pixels;
        // the handle's up vector must point along it.
        var toBox = b.textBox.anchoredPosition - ((Vector2)Camera.main.WorldToScreenPoint(target.position) - new Vector2(960, 540));
        Assert.True(Vector2.Angle(b.handle.rotation * Vector3.up, toBox) < 0.5f);

        b.SetOptions(new[] { "a", "b", "c" });
        var options = b.text.GetComponentsInChildren<TextMeshProUGUI>().Where(o => o != b.text);
        // Three options are spaced 30 apart around the middle, and the highlight starts on the
        // first.
        Assert.Equal(new[] { 30f, 0, -30 }, options.Select(o => o.rectTransform.anchoredPosition.y));
        var highlight = b.text.GetComponentInChildren<Image>();
        Assert.Equal(30, highlight.rectTransform.anchoredPosition.y);
        // An index past the last option ends on the last one, so 5 lands on the third at -30.
        b.ChangeSelectedOption(5);
        Assert.Equal(-30, highlight.rectTransform.anchoredPosition.y);

        b.shakeSwitches.Add(0);
        b.SetContent("Hello"); // longer than the text the shake first copied
        Engine.Run(0.2f);
        // Vertex 16 is character 4's bottom-left; staying within 5 units of that glyph shows the
        // shake covers the added characters.
        Assert.True(Vector3.Distance(b.text.textInfo.meshInfo[0].vertices[16], b.text.textInfo.characterInfo[4].bottomLeft) < 5);
    }

    // SLIPS 1.11: past the box corner the side edge gives the distance, so the box stays beyond the tail's end.
    [Fact]
    public void TailPastTheCornerKeepsTheBoxBeyondIt()
    {
        Speech("BOB: Hi");
        var bob = Npc("BOB");
        bubble.defaultAngle = -60;
        var b = NewBubble(bob.transform, -60);
        b.targetOffset = bob.headPos;
        Begin();
        Engine.Run(0.2f);
        // dir is the unit vector 60° left of straight up, the -60° default angle; both the view's
        // bubble and the new bubble must lie more than 100 px along it from the head.
        var dir = new Vector2(-Mathf.Sin(Mathf.PI / 3), Mathf.Cos(Mathf.PI / 3));
        Assert.True(Vector2.Dot(Box - Head(bob), dir) > 100);
        Assert.True(Vector2.Dot(b.textBox.anchoredPosition + new Vector2(960, 540) - Head(bob), dir) > 100);
    }

    [Fact]
    public void TALK9_WorldSpeechBubble()
    {
        Make<Camera>(c => c.tag = "MainCamera");
        var speaker = new GameObject("Speaker").transform;
        speaker.position = new Vector3(0, 0, 10);
        var name = Prefabs.Add<TextMeshPro>(null, "Name");
        name.text = "BOB";
        var b = Make<SpeechBubble>(s =>
        {
            s.speaker = speaker;
            s.offset = Vector3.right;
            s.text = Prefabs.Add<TextMeshPro>(s.transform, "Text");
            s.bubble = s.gameObject.AddComponent<SpriteRenderer>();
            s.handle = Prefabs.Child(s.transform, "Handle").transform;
            s.optionText = Asset(Prefabs.Add<TextMeshPro>(null, "Option"));
            s.selectBg = Asset(Prefabs.Add<SpriteRenderer>(null, "Select"));
        });
        b.shakeSwitches.Add(0);
        b.SetContent("i"); // after the shake copied the empty text
        Assert.Equal(2.5f, b.bubble.size.x); // a tiny text keeps the minimum width
        Assert.True(b.transform.position.y > speaker.position.y + 2.2f);
        // PositionName places the name label on the bubble's corner; 14 steps let it settle, 5
        // more must not move it, and it draws at sorting order 10.
        b.StartCoroutine(b.PositionName(name.transform));
        Engine.Step(14); // 0.25 s
        var corner = name.transform.position;
        Engine.Step(5);
        Assert.True(Vector3.Distance(corner, name.transform.position) < 0.001f); // SLIPS 1.14: it stays on the corner
        Assert.True(Vector3.Distance(b.text.textInfo.meshInfo[0].vertices[0], b.text.textInfo.characterInfo[0].bottomLeft) < 0.5f); // shaken in place
        Assert.Equal(10, name.sortingOrder);

        b.SetOptions(new[] { "a", "b", "c" });
        var ys = b.GetComponentsInChildren<TextMeshPro>().Where(t => t.name.StartsWith("Option")).Select(t => t.transform.localPosition.y);
        // Option rows sit 0.2 apart from 0.1 down; rounding to one decimal absorbs float drift.
        Assert.Equal(new[] { 0.1f, -0.1f, -0.3f }, ys.Select(y => System.MathF.Round(y * 10) / 10));
        var highlight = Object.FindObjectsByType<SpriteRenderer>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(s => s.name.StartsWith("Select"));
        // The highlight exists but stays inactive after SetOptions.
        Assert.False(highlight.gameObject.activeSelf);
    }

    [Fact]
    public void TALK10_BottomTypewriterText()
    {
        // Three bottom texts: default auto-advance, persist, and auto-advance off.
        BottomText Text() => Make<BottomText>(b => b.textbox = Prefabs.Add<TextMeshProUGUI>(b.transform, "Text", true));
        var gone = Text();
        var kept = Text();
        var manual = Text();
        gone.StartCoroutine(gone.ShowText("abc"));
        kept.StartCoroutine(kept.ShowText("abc", persist: true));
        manual.StartCoroutine(manual.ShowText("abc", autoAdvance: false));
        Engine.Step(7); // 0.05 s a step
        // Characters appear at the typewriter's pace: one shown after 7 steps, all three after 13.
        Assert.Equal(1, gone.textbox.maxVisibleCharacters);
        Engine.Step(6);
        Assert.Equal(3, gone.textbox.maxVisibleCharacters);
        // Auto-advance hides the default text about 3 s after typing ends, persist keeps it, and
        // the manual one waits for the Action button.
        Engine.Run(2.9f);
        Assert.True(gone.gameObject.activeSelf);
        Engine.Run(0.2f);
        Assert.Equal((false, true, true), (gone.gameObject.activeSelf, kept.gameObject.activeSelf, manual.gameObject.activeSelf));
        Input.PressButton("Action");
        Engine.Step();
        Assert.False(manual.gameObject.activeSelf);
    }

    [Fact]
    public void TALK11_RandomSign()
    {
        Gm("-> x\n===\ntitle: A\n---\nKeep out of the woods\nSecond line\n===\ntitle: B\n---\nBeware of the dog\nAnother line");
        // An empty view list means no view answers T's options, so the dialogue keeps running.
        var views = new DialogueViewBase[0];
        gm.dialogueRunner.SetDialogueViews(views);
        gm.dialogueRunner.StartDialogue("T"); // stays running: no view answers the options
        var sign = Make<RandomSign>(s =>
        {
            s.nodes = new[] { "A", "B" };
            s.runDialogue = s.gameObject.AddComponent<RunDialogue>();
            s.text = s.gameObject.AddComponent<TextMeshPro>();
            // Both candidate lines, 21 and 17 characters, pass the 10-character threshold but not
            // the 30 one, and size 6 is expected.
            s.sizeThresholds = new[] { new FontSizeLengthThreshold { stringLength = 10, fontSize = 6 }, new FontSizeLengthThreshold { stringLength = 30, fontSize = 4 } };
        });
        Engine.Step(3);
        Assert.Equal("", sign.text.text); // waits for the running dialogue
        gm.dialogueRunner.Stop();
        // After Stop the sign starts its chosen node, shows its first line, then restores the
        // runner's own views array.
        Engine.Step(2);
        Assert.Contains(sign.runDialogue.startNode, sign.nodes);
        Assert.Contains(sign.text.text, new[] { "Keep out of the woods", "Beware of the dog" });
        Assert.Equal(6, sign.text.fontSize);
        Assert.Same(views, gm.dialogueRunner.dialogueViews);
    }

    [Fact]
    public void TALK12_BurnableSign()
    {
        Gm("Hi");
        Object.Instantiate(Prefabs.Player());
        // The switch stores "signGone", and its onSwitched calls the sign's Remove.
        var sw = Make<VariableSwitch>(s => { s.switchVariable = "signGone"; s.onSwitched = new UnityEvent(); s.offSwitched = new UnityEvent(); });
        RemovableSign sign = null;
        var read = Make<RunDialogue>(r =>
        {
            r.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            sign = r.gameObject.AddComponent<RemovableSign>();
            sign.persistentSwitch = sw;
            sign.componentsToDisable = new MonoBehaviour[] { r };
            sign.fire = Prefabs.Add<ParticleSystem>(r.transform, "Fire");
            sign.fire.gameObject.SetActive(false);
        });
        sw.onSwitched.AddListener(sign.Remove);
        // Three steps put the player in the sign's trigger and show the interact prompt.
        Engine.Step(3);
        Assert.True(gm.ui.interactPrompt.gameObject.activeSelf); // the player is at the sign
        sign.CheckRemoval(); // $removeNextSign unset: nothing
        Assert.True(read.enabled);

        gm.dialogueRunner.VariableStorage.SetValue("$removeNextSign", true);
        // With $removeNextSign set, CheckRemoval disables the listed RunDialogue, hides the prompt
        // and starts the fire unparented, so it outlives the sign.
        sign.CheckRemoval();
        Assert.False(read.enabled);
        Assert.False(gm.ui.interactPrompt.gameObject.activeSelf);
        var fire = sign.fire;
        Assert.True(fire.isPlaying && fire.gameObject.activeSelf && fire.transform.parent == null);
        // The sign is destroyed about 2 s later, with $signGone set by then; the fire is gone
        // within 10 more seconds.
        Engine.Run(1.9f);
        Assert.True(sign != null);
        Engine.Run(0.2f);
        Assert.True(gm.dialogueRunner.VariableStorage.TryGetValue("$signGone", out bool gone) && gone);
        Assert.True(sign == null && fire != null);
        Engine.Run(10);
        Assert.True(fire == null);
    }

    [Fact]
    public void TALK13_VoiceStudioTakes()
    {
        var studio = Make<VoiceStudioControls>(v =>
        {
            v.avatarAnim = v.gameObject.AddComponent<Animator>();
            v.lipSyncAnim = v.gameObject.AddComponent<LipSyncAnimatorCutout>();
            v.lipSyncerCutout = v.gameObject.AddComponent<LipSyncerCutout>();
            v.lipSyncerCutout.sourceAudio = new AudioClip { name = "line1" };
            v.videoPlayer = v.gameObject.AddComponent<VideoPlayer>();
        });
        studio.videoPlayer.time = 7;
        // Speak restarts the video from 0 and names the lip-sync clip and mouth shapes after the
        // source audio.
        studio.Speak();
        Assert.Equal((0d, true), (studio.videoPlayer.time, studio.videoPlayer.isPlaying));
        Assert.Equal(("line1", "line1 - Mouth Shapes"), (studio.lipSyncAnim.clipName, studio.lipSyncAnim.mouthShapesName));
        Engine.Run(0.1f); // 5 fixed ticks
        // DoAnim at 0.1 s into the take is replayed by Repeat at that offset: Idle for the first
        // steps, Wave by nine.
        studio.DoAnim("Wave");
        studio.avatarAnim.Play("Idle");
        studio.Repeat();
        Engine.Step(3);
        Assert.True(Is(studio, "Idle"));
        Engine.Step(6);
        Assert.True(Is(studio, "Wave"));

        // A new Speak clears the recorded poses, so Repeat leaves the avatar in Idle.
        studio.Speak(); // a new take drops the poses
        studio.avatarAnim.Play("Idle");
        studio.Repeat();
        Engine.Step(20);
        Assert.True(Is(studio, "Idle"));
    }
}
