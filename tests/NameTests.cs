/*
 * Drives the name-entry screens through the test engine: the letter wheel slot, the slot-by-slot
 * name controller and its input, the branching line tree that follows chosen letters, and the
 * typed-name screen that turns letters into stats. Each helper builds a component with Make and
 * fills its fields in the callback. The test then advances frames with Engine.Step or Engine.Run
 * so the component's lifecycle and updates see that wiring. Slots are parented under the
 * controller, and the controller and its line point at each other, so those fields are set
 * together in one callback.
 */
using System.Linq;
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class NameTests : EngineTest
{
    /// <summary>
    /// Builds a slot with the child list it scrolls, plus the Image and CanvasGroup that SetState
    /// colours and fades.
    /// </summary>
    static LetterSelect Slot(Transform parent = null) => Make<LetterSelect>(s =>
    {
        s.listTransform = (RectTransform)Prefabs.Child(s.transform, "List", true).transform;
        s.background = s.gameObject.AddComponent<Image>();
        s.canvasGroup = s.gameObject.AddComponent<CanvasGroup>();
    }, parent);

    static LineRenderer LinePrefab()
    {
        var lr = new GameObject("Line").AddComponent<LineRenderer>();
        Engine.MakeAsset(lr.gameObject);
        return lr;
    }

    static LineRenderer[] Lines() => Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None);

    /// <summary>
    /// Builds a controller with the given number of slots under it and a line view that points back
    /// at it; the line's sphereMoveTime of 0.1 s is short enough for the 0.3 s runs in NAME3 to
    /// finish each move.
    /// </summary>
    static NameSelectController Names(int slots) => Make<NameSelectController>(c =>
    {
        c.letterSelects = Enumerable.Range(0, slots).Select(i => Slot(c.transform)).ToList();
        c.finishInstructions = Prefabs.Child(c.transform, "Instructions");
        c.onLetterSelect = new UnityEvent();
        c.onLetterRevert = new UnityEvent();
        c.onNameComplete = new UnityEvent();
        c.nameLine = Make<NewNameSelectLine>(l =>
        {
            l.movingSphere = new GameObject("Sphere");
            l.linePrefab = LinePrefab();
            l.sphereMoveTime = .1f;
            l.nameSelectController = c;
        });
    });

    [Fact]
    public void NAME1_LetterWheelSlot()
    {
        var s = Slot();
        s.MoveDown();
        s.MoveDown();   // within tweenTime: ignored
        Engine.Run(.2f);
        // After one accepted move the wheel stands at index 27 with its list at y 1100, and index
        // 28 sits at 1140, so each index shifts the list by 40.
        Assert.Equal('A', s.letter);
        Assert.Equal(27, s.currentLetter);
        Assert.Equal(1100, s.listTransform.localPosition.y, 3);
        s.JumpToLetter('B');
        Assert.Equal(28, s.currentLetter);
        Assert.Equal(1140, s.listTransform.localPosition.y, 3);
        // After 'B' at 28, 'C' is expected at index 2 rather than 29, and MoveUp then returns to
        // 'B' at 28.
        s.JumpToLetter('C');
        Assert.Equal(2, s.currentLetter);
        s.MoveUp();
        Assert.Equal('B', s.letter);
        Assert.Equal(28, s.currentLetter);
        // Reset leaves the slot blank, shown as a space.
        s.Reset();
        Assert.Equal(' ', s.letter);
        // Confirmed is green and opaque, Active white and opaque, Complete white at half alpha;
        // NAME2 reads these alphas to find the active slot.
        s.SetState(LetterSelectState.Confirmed);
        Assert.Equal((Color.green, 1f), (s.background.color, s.canvasGroup.alpha));
        s.SetState(LetterSelectState.Active);
        Assert.Equal((Color.white, 1f), (s.background.color, s.canvasGroup.alpha));
        s.SetState(LetterSelectState.Complete);
        Assert.Equal((Color.white, .5f), (s.background.color, s.canvasGroup.alpha));
    }

    [Fact]
    public void NAME2_EnterThePlayerName()
    {
        var gm = Game();
        var c = Names(4);
        int selects = 0, reverts = 0, done = 0;
        c.onLetterSelect.AddListener(() => selects++);
        c.onLetterRevert.AddListener(() => reverts++);
        c.onNameComplete.AddListener(() => done++);
        float[] Alphas() => c.letterSelects.Select(s => s.canvasGroup.alpha).ToArray();
        // One step first so the controller has started before any key arrives.
        Engine.Step();
        foreach (var ch in "5ab") { Keyboard.Type(ch); Engine.Step(); }   // "5" is not taken
        // 'a' and 'b' confirm slots 0 and 1, so slot 2 becomes the only one at alpha 1.
        Assert.Equal(new[] { .5f, .5f, 1, .5f }, Alphas());
        // Cancel reverts the last confirmed slot, making slot 1 active again and raising one
        // revert event.
        InputAction.Press("Gameplay/Cancel");
        Assert.Equal(new[] { .5f, 1, .5f, .5f }, Alphas());
        Keyboard.Type('c');
        Engine.Step();
        // Menu ends entry: 'c' replaced 'b' in slot 1, so the name is "AC", with three selects (a,
        // b, c), one revert and one completion.
        InputAction.Press("Gameplay/Menu");
        Assert.Equal("AC", gm.playerName);
        Assert.Equal((3, 1, 1), (selects, reverts, done));
        // After Menu the finish instructions are hidden, and both Interact and typed letters leave
        // the slots untouched.
        Assert.False(c.finishInstructions.activeSelf);
        InputAction.Press("Gameplay/Interact");   // reviewing: ignored
        Assert.Equal(3, selects);
        InputAction.Release("Gameplay/Interact");
        Keyboard.Type('z');   // reviewing: ignored
        Engine.Step();
        Assert.Equal(' ', c.letterSelects[2].letter);
        // CancelReview takes two steps before the instructions show again and slot 2 takes input;
        // moving down gives 'A', as MoveDown did in NAME1.
        c.CancelReview();
        Engine.Step(2);
        Assert.True(c.finishInstructions.activeSelf);
        InputAction.SetValue("Gameplay/Movement", Vector2.down);
        Engine.Step();
        Assert.Equal('A', c.letterSelects[2].letter);
        InputAction.Press("Gameplay/Interact");
        Assert.Equal(4, selects);
        // With the controller's object inactive, typed keys raise no select; once it is active
        // again, typing selects as before.
        c.gameObject.SetActive(false);
        Keyboard.Type('d');   // disabled: ignored
        Assert.Equal(4, selects);
        c.gameObject.SetActive(true);
        Keyboard.Type('d');
        Assert.Equal(5, selects);
    }

    [Fact]
    public void NAME3_NameTreePath()
    {
        var line = Names(3).nameLine;
        var sphere = line.movingSphere.transform;
        Engine.Step();
        // Each branch adds 28 line renderers (29 to 57 to 85), and BackUp with that letter removes
        // them again.
        Assert.Equal(29, Lines().Length);
        line.BackUp(' ');   // no move yet: ignored
        // ChangeHighlight(26) picks the branch that Branch('A') then follows; the 0.3 s run
        // outlasts the 0.1 s sphere move.
        line.ChangeHighlight(26);
        line.Branch('A');
        Engine.Run(.3f);
        Assert.Equal(57, Lines().Length);
        // Branch 26 leaves the node (10,0,0) at 62.5°; the straight runs 10 further right.
        float a = 62.5f * Mathf.Deg2Rad;
        var first = new Vector3(20 + 5 * Mathf.Cos(a), 5 * Mathf.Sin(a), 0);
        // Unity's == on Vector3 compares within a small tolerance, which absorbs the float drift
        // of the cos and sin terms.
        Assert.True(first == sphere.position);
        line.Branch('B');
        Engine.Run(.3f);
        Assert.Equal(85, Lines().Length);
        line.BackUp('B');
        Engine.Run(.3f);
        Assert.Equal(57, Lines().Length);
        Assert.True(first == sphere.position);
        // After backing up, the sphere is back on the first branch end, and the line's own
        // transform sits 10 units behind it on z.
        Assert.True(first + Vector3.back * 10 == line.transform.position);
    }

    /// <summary>
    /// Builds the typed-name screen; the onValueChanged listener makes every TypeText call run
    /// UpdateFromTextChange, the path all NAME4 assertions go through.
    /// </summary>
    static NameSelectLines TypedNameScreen() => Make<NameSelectLines>(l =>
    {
        l.linePrefab = LinePrefab();
        l.branchLength = 5;
        l.cameraZoomCurve = new AnimationCurve();
        l.movingSphere = new GameObject("Sphere");
        l.nameInput = Prefabs.Add<TMP_InputField>(l.transform, "Input", true);
        l.nameInput.onValueChanged.AddListener(_ => l.UpdateFromTextChange());
        l.HPDisplay = Prefabs.Add<TextMeshProUGUI>(l.transform, "HP", true);
        l.OffenseDisplay = Prefabs.Add<TextMeshProUGUI>(l.transform, "Off", true);
        l.DefenseDisplay = Prefabs.Add<TextMeshProUGUI>(l.transform, "Def", true);
        l.UtilityDisplay = Prefabs.Add<TextMeshProUGUI>(l.transform, "Util", true);
    });

    /// <summary>
    /// Reads the four stat labels as HP/Offense/Defense/Utility, e.g. "15/0/0/0" before any letter.
    /// </summary>
    static string Stats(NameSelectLines l) => string.Join("/", new[] { l.HPDisplay, l.OffenseDisplay, l.DefenseDisplay, l.UtilityDisplay }.Select(t => t.text));

    [Fact]
    public void NAME4_TypedNameScreen()
    {
        var l = TypedNameScreen();
        Engine.Step();
        // The lines found after the first step, less the first one returned, form the 27-line
        // starting fan.
        var fan = Lines().Skip(1).ToArray();
        Assert.Equal(27, fan.Length);
        Assert.Equal("15/0/0/0", Stats(l));
        l.nameInput.TypeText("A");
        // 'A' moves one point from HP to offense (14/1), 'B' another (13/2), and backspace
        // restores 14/1.
        Assert.Equal("14/1/0/0", Stats(l));
        // The chosen branch widens to 4 while the others keep 0.5, and a new fan of 27 lines
        // appears, 28 to 55.
        Assert.Equal((4f, .5f), (fan[0].startWidth, fan[1].startWidth));
        Assert.Equal(55, Lines().Length);
        Engine.Run(2);
        // After 2 s the sphere rests on the chosen branch's tip, 10 from the root with
        // branchLength 5, and unchosen branches have shrunk to near zero length.
        var tip = fan[0].GetPosition(1);
        Assert.True(tip == l.movingSphere.transform.position);
        Assert.Equal(10, Vector3.Distance(tip, l.transform.position), 3);
        Assert.True(Vector3.Distance(fan[1].GetPosition(1), fan[1].GetPosition(0)) < .1f);   // shrunk back
        l.nameInput.TypeText("B");
        Assert.Equal(("13/2/0/0", 82), (Stats(l), Lines().Length));
        // Backspace restores the stats but leaves all 82 lines in place.
        l.nameInput.TypeText("\b");
        Assert.Equal(("14/1/0/0", 82), (Stats(l), Lines().Length));
    }

    [Fact]
    public void NAME4_OnlyLettersAToZAreTaken()
    {
        var l = TypedNameScreen();
        Engine.Step();
        l.nameInput.TypeText("5é" + new string('J', 15));
        // '5' and 'é' are dropped and fifteen J's are cut to fourteen; each J moved one point from
        // HP to defense, 15 to 1 and 0 to 14.
        Assert.Equal(new string('J', 14), l.nameInput.text);
        Assert.Equal("1/0/14/0", Stats(l));
    }
}
