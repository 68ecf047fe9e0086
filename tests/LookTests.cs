/*
 * Tests for the character look system. Helpers build part assets, option sets, a rigged body and a
 * creator screen entirely in code. Each test then drives a CreatedCharacter, CharacterCreatorUI,
 * CharaThumbnailGenerator or Face and checks the worn renderers, materials, colours and files.
 * Part and Options make the data a body reads, Body supplies the rig that worn parts bind to, and
 * Creator wraps a body in menus built from button prefabs. Engine.Step and Engine.Run advance
 * time, so asserts after them see per-frame updates and deferred destruction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CharacterCreator;
using LORMEZA;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static CharacterCreator.CharacterMeshOptionType;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class LookTests : EngineTest
{
    /// <summary>
    /// Makes n separate materials named with a running index, so Mats("hair", 3) gives hair0, hair1
    /// and hair2. Tests compare these by reference or by name.
    /// </summary>
    static Material[] Mats(string name, int n) => Enumerable.Range(0, n).Select(i => new Material { name = name + i }).ToArray();

    // A part asset: a skinned prefab bound to its own "Head" bone, or an unskinned mesh.
    static CharacterMeshOption Part(string name, CharacterMeshOptionType type, bool skinned = true, params Material[] mats)
    {
        var o = Prefabs.Asset<CharacterMeshOption>(name);
        o.optionType = type;
        o.materialOptions = mats.Select(m => new MaterialOption { material = m }).ToArray();
        // Both lists start empty, so a part has no dependencies or exclusions until a test assigns
        // its own array.
        o.requiredOtherMeshes = o.disallowedOtherMeshes = new CharacterMeshOption[0];
        var go = new GameObject(name);
        // The single bone is the part's own Head child. LOOK1 expects the worn copy's bone to be
        // the body's Head instead, so wearing rebinds bones by name.
        if (skinned) (o.mesh = go.AddComponent<SkinnedMeshRenderer>()).bones = new[] { Prefabs.Child(go.transform, "Head").transform };
        else o.unskinnedMesh = go.AddComponent<MeshRenderer>();
        Engine.MakeAsset(go);
        return o;
    }

    /// <summary>
    /// Each group is keyed by the type of its first part, so every part in a group must share that
    /// type. A second group of the same type would be a duplicate key. The order of skins sets the
    /// skin index that ApplySkin and GetSkin use.
    /// </summary>
    static CharacterOptions Options(Material[] skins, params CharacterMeshOption[][] groups)
    {
        var o = Prefabs.Asset<CharacterOptions>("Options");
        o.options = new GenericDictionary<CharacterMeshOptionType, CharacterMeshOption[]>();
        foreach (var g in groups) o.options.Add(g[0].optionType, g);
        o.skinMaterialOptions = skins.Select(m => new SkinOption { material = m }).ToArray();
        return o;
    }

    // A rig Hips/Head/HatBone (hat bone .5 above the head); the avatar's rest pose has the head 1.5 up.
    static CreatedCharacter Body(CharacterOptions options) => Make<CreatedCharacter>(c =>
    {
        c.options = options;
        c.rootBone = Prefabs.Child(c.transform, "Hips").transform;
        var head = Prefabs.Child(c.rootBone, "Head").transform;
        var hat = Prefabs.Child(head, "HatBone").transform;
        hat.localPosition = Vector3.up * .5f;
        // The head and hat bones are the body's reference bones. LOOK3's cut plane is placed from
        // the hat bone's offset.
        c.referenceBones = new[] { head, hat };
        c.animator = c.gameObject.AddComponent<Animator>();
        // The rest pose puts Head 1.5 up, and LOOK1 expects an unskinned part to sit at local y
        // -1.5 to cancel that height.
        c.animator.avatar = new Avatar { humanDescription = new HumanDescription { skeleton = new[] { new SkeletonBone { name = "Head", position = Vector3.up * 1.5f, rotation = Quaternion.identity } } } };
    });

    /// <summary>
    /// Instantiated copies carry Unity's "(Clone)" suffix. Single fails if the part is missing or
    /// worn twice, which is how LOOK3 shows Band is not piled up.
    /// </summary>
    static Renderer Worn(CreatedCharacter c, string part) => c.renderers.Single(r => r.name == part + "(Clone)");

    // A button prefab: IconButton and background Image on the root, an icon Image child.
    static T ButtonPrefab<T>(Action<T, IconButton, Image, Image> wire) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        // The object is deactivated before components are added, so their Awake and OnEnable wait
        // until wire has filled in the fields.
        go.SetActive(false);
        var btn = go.AddComponent<IconButton>();
        btn.icon = go.transform;
        btn.onPress = new UnityEvent();
        var b = go.AddComponent<T>();
        // The root Image is the background and the child Icon Image is the icon. wire copies both
        // into the concrete button type's own fields.
        wire(b, btn, go.AddComponent<Image>(), Prefabs.Add<Image>(go.transform, "Icon", true));
        Engine.MakeAsset(go);
        return b;
    }

    static CharacterCreatorUI Creator(CreatedCharacter c) => Make<CharacterCreatorUI>(ui =>
    {
        ui.chara = c;
        // The tests detect selection by these two colours: green means selected.
        ui.selectedBtnColor = Color.green;
        ui.unselectedBtnColor = Color.black;
        ui.optionButton = ButtonPrefab<CharacterOptionButton>((b, btn, bg, icon) => { b.btn = btn; b.background = bg; b.iconHolder = icon; });
        ui.materialButton = ButtonPrefab<MaterialOptionButton>((b, btn, bg, icon) => { b.btn = btn; b.background = bg; b.iconHolder = icon; });
        ui.optionTypeButton = ButtonPrefab<CharacterOptionTypeButton>((b, btn, bg, icon) =>
        { b.btn = btn; b.image = bg; b.label = Prefabs.Add<TextMeshProUGUI>(b.transform, "Label", true); });
        ui.optionTypeMenu = (RectTransform)Prefabs.Child(ui.transform, "Types", true).transform;
        ui.optionMenu = (RectTransform)Prefabs.Child(ui.transform, "Parts", true).transform;
        ui.materialsMenu = (RectTransform)Prefabs.Child(ui.transform, "Materials", true).transform;
        ui.platform = Prefabs.Child(ui.transform, "Platform").transform;
        // The skin button is a scene copy of the type-button prefab. Its press opens the skin list
        // in the materials menu, which LOOK5 clicks.
        ui.skinBtn = Object.Instantiate(ui.optionTypeButton, ui.transform);
        ui.skinBtn.btn.onPress.AddListener(ui.LoadSkinOptions);
    });

    [Fact]
    public void LOOK1_BuildACharacterFromParts()
    {
        var hm = Mats("hair", 3);
        var skins = Mats("skin", 2);
        var h1 = Part("h1", Hair, true, hm[0], hm[1]);
        var h2 = Part("h2", Hair, true, hm[2], hm[1]);
        // This mouth is a skin part, so it is expected to wear the current skin material.
        var mouth = Part("mouth", Mouth);   // no materials: ChooseMat is skipped
        mouth.skin = true;
        var c = Body(Options(skins, new[] { h1, h2 }, new[] { Part("eyes", Eyes, false, Mats("eye", 1)) }, new[] { mouth }));
        // Wears the first part of each group (h1, eyes, mouth), which gives three renderers.
        c.ChooseFirstOption();
        Assert.Equal(3, c.renderers.Count);
        var hair = (SkinnedMeshRenderer)Worn(c, "h1");
        Assert.Same(c.rootBone.Find("Head"), hair.bones[0]);
        Assert.Equal(new Vector3(0, -1.5f, 0), Worn(c, "eyes").transform.localPosition);
        Assert.Same(skins[0], Worn(c, "mouth").sharedMaterial);
        // Skin 1 and hair colour 1 are set separately: the mouth follows the skin, and h1 takes
        // hm[1].
        c.ApplySkin(1);
        c.ApplyMat(h1, 1);
        Assert.Same(skins[1], Worn(c, "mouth").sharedMaterial);
        Assert.Same(hm[1], hair.sharedMaterial);
        // Switching hair keeps colour index 1. h2's index 1 is also hm[1], so the same material
        // shows up on the new part.
        c.ChooseOption(Hair, h2);
        // The old hair is destroyed only at the end of the frame; after the step, Unity's null
        // check on it reports false.
        Engine.Step();
        Assert.False(hair);
        Assert.Equal(3, c.renderers.Count);
        Assert.Same(hm[1], Worn(c, "h2").sharedMaterial);
    }

    [Fact]
    public void LOOK2_RequiredAndForbiddenParts()
    {
        var b = Part("B", Mouth);
        var r = Part("R", Hair, true, Mats("r", 2));
        r.requiredOtherMeshes = new[] { b };
        var m = Part("M", Mouth);
        var h = Part("H", Eyes);
        h.disallowedOtherMeshes = new[] { b, m };   // also empties the Mouth type
        var h2 = Part("H2", Eyes);
        h2.disallowedOtherMeshes = new[] { b };
        // Defaults are R, E and M. B is not a group member; it appears only because R requires it.
        var c = Body(Options(Mats("skin", 1), new[] { r }, new[] { Part("E", Eyes), h, h2 }, new[] { m }));
        int Bs() => c.renderers.Count(x => x.name == "B(Clone)");
        c.ChooseFirstOption();
        // Exactly one B exists, pulled in by R.
        Assert.Equal(1, Bs());
        // B has no material options, so no material is assigned to it.
        Assert.Null(Worn(c, "B").sharedMaterial);
        c.ChooseOption(Eyes, h);
        // H forbids both B and M. B leaves, and the Mouth type is left with nothing worn.
        Assert.Equal(0, Bs());
        // Only Hair and Eyes remain in the saved choices.
        Assert.Equal(2, c.GetChosenOptions().meshOptions.Count);
        c.ChooseOption(Eyes, h2);
        // H2 forbids only B, so B stays away while M is not excluded.
        Assert.Equal(0, Bs());
        c.ChooseOption(Eyes, c.options.options[Eyes][0]);
        // Returning to the plain eyes part lets R's requirement bring B back.
        Assert.Equal(1, Bs());
    }

    [Fact]
    public void LOOK2_ARequiredPartKeepsOnlyAColourItHas()
    {
        var b = Part("B", Hair, true, Mats("b", 1));
        var r = Part("R", Hair, true, Mats("r", 2));
        r.requiredOtherMeshes = new[] { b };
        var c = Body(Options(Mats("skin", 1), new[] { Part("H", Hair, true, Mats("h", 2)), r }));
        c.ChooseFirstOption();
        // Sets colour 1 on the first hair, H, before swapping to R.
        c.ApplyMat(c.options.options[Hair][0], 1);
        c.ChooseOption(Hair, r);   // B has no colour 1
        // B has one colour, so it ends up with b0 instead of a missing index 1.
        Assert.Equal("b0", Worn(c, "B").sharedMaterial.name);
    }

    [Fact]
    public void LOOK3_HatsCutTheHair()
    {
        // Long is the normal hair; hatDefault names the shorter part expected to replace it under
        // a cutting hat.
        var hair = Part("Long", Hair, false, Mats("long", 1));
        hair.hatDefault = Part("Short", Hair, false, Mats("short", 1));
        var neck = Part("Neck", Hair);
        neck.skin = true;
        hair.requiredOtherMeshes = new[] { Part("Band", Hair, false, Mats("band", 1)), neck };
        var hat = Part("Hat", Eyes, false);
        hat.unskinnedBoneOption = (CharaBoneOption)1;
        hat.cutHair = true;
        hat.cutoffPoint = hat.cutoffNormal = Vector3.forward;
        // A body with a cutting hat but no hair group must still dress without failing.
        Body(Options(Mats("skin", 1), new[] { hat })).ChooseFirstOption();   // no hair: nothing to cut
        var skins = Mats("skin", 1);
        // The hat is first in its group, so ChooseFirstOption wears it and the hair is swapped to
        // Short.
        var c = Body(Options(skins, new[] { hair }, new[] { hat, Part("Bare", Eyes, false) }));
        c.ChooseFirstOption();
        var m = Worn(c, "Short").material;
        // The hat bone is .5 above the head: +.5 on z in the parts' -90° X space.
        Assert.True(new Vector3(0, 0, 1.5f) == (Vector3)m.GetVector("_PlanePosition"));
        Assert.True(Vector3.forward == (Vector3)m.GetVector("_PlaneNormal"));
        // Choosing Bare removes the hat, so Long and its required parts are worn again.
        c.ChooseOption(Eyes, c.options.options[Eyes][1]);
        m = Worn(c, "Long").material;
        Assert.Equal("band0", Worn(c, "Band").sharedMaterial.name);   // respawned once, not piled up
        Assert.Same(skins[0], Worn(c, "Neck").sharedMaterial);
        // Without a hat, the plane is pushed 100 up with an up normal, which the test expects in
        // place of a cut.
        Assert.True(Vector3.up * 100 == (Vector3)m.GetVector("_PlanePosition"));
        Assert.True(Vector3.up == (Vector3)m.GetVector("_PlaneNormal"));
    }

    [Fact]
    public void LOOK4_SaveAndRebuildALook()
    {
        var mm = Mats("mouth", 2);
        var mouth = Part("mouth", Mouth, true, mm);
        var jaw = Part("jaw", Eyes);
        var face = Part("face", Eyes);
        face.skin = jaw.skin = true;
        // The face needs the jaw, and the jaw needs the mouth, so wearing the face spawns all
        // three.
        jaw.requiredOtherMeshes = new[] { mouth };   // two levels down: face, jaw, mouth
        face.requiredOtherMeshes = new[] { jaw };
        var anyMouth = Part("anyMouth", Mouth);
        // anyMouth is the Mouth group's only entry and symbolic. ApplyMat on it sets the colour
        // the real mouth receives.
        anyMouth.symbolic = true;
        var hm = Mats("hair", 2);
        var o = Options(Mats("skin", 2), new[] { anyMouth }, new[] { Part("h1", Hair, true, hm), Part("h2", Hair, true, hm) }, new[] { face });
        var a = Body(o);
        a.ChooseFirstOption();
        a.ChooseOption(Hair, o.options[Hair][1]);
        a.ApplyMat(o.options[Hair][1], 1);
        a.ApplyMat(anyMouth, 1);
        a.ApplySkin(1);
        var saved = a.GetChosenOptions();
        // One entry per type. The jaw and mouth pulled in by the face are not saved as entries of
        // their own.
        Assert.Equal(3, saved.meshOptions.Count);
        Assert.Equal(1, saved.skinIndex);
        var b = Body(o);
        b.Generate(saved);   // the face rebuilds the mouth after the Mouth entry; ForceMouthMat restores it
        Assert.Same(mm[1], Worn(b, "mouth").sharedMaterial);
        // Rebuilding from the save must produce identical JSON, so no choice or index is lost in a
        // round trip.
        Assert.Equal(JsonUtility.ToJson(saved), JsonUtility.ToJson(b.GetChosenOptions()));
    }

    [Fact]
    public void LOOK5_CreatorScreenPicks()
    {
        var hm = Mats("hair", 2);
        var mm = Mats("mouth", 2);
        var hairs = new[] { Part("h0", Hair, true, hm), Part("h1", Hair, true, hm), Part("h2", Hair, true, hm) };
        // Hidden parts and skins are left out of the menus, so menu positions skip them.
        hairs[2].showInCreator = false;
        var o = Options(Mats("skin", 3), hairs, new[] { Part("mouth", Mouth, true, mm) });
        o.skinMaterialOptions[1].showInCreator = false;
        var c = Body(o);
        var ui = Creator(c);
        var es = Make<EventSystem>();
        // The step after each click lets the menus rebuild before the next child is looked up by
        // index.
        void Press(Transform menu, int i) { es.Click(menu.GetChild(i).gameObject); Engine.Step(); }
        Color Bg(Transform menu, int i) => menu.GetChild(i).GetComponent<Image>().color;
        // One step lets the creator build its menus before anything is read.
        Engine.Step();
        // Type buttons follow group order and are labelled with the type names.
        Assert.Equal(new[] { "Hair", "Mouth" }, ui.optionTypeMenu.Cast<Transform>().Select(t => t.GetComponentInChildren<TMP_Text>().text));
        Assert.Equal(Color.green, ui.skinBtn.image.color);
        // The skin list is open first: three skins minus the hidden one leaves two buttons.
        Assert.Equal(2, ui.materialsMenu.childCount);
        // Opens Mouth and picks colour 1. The result is checked at the end as mm[1] on the mouth.
        Press(ui.optionTypeMenu, 1);
        Press(ui.materialsMenu, 1);
        Press(ui.optionTypeMenu, 0);
        // h2 is hidden, so the part menu shows h0 and h1, and the worn h0 is highlighted.
        Assert.Equal(2, ui.optionMenu.childCount);
        Assert.Equal(Color.green, Bg(ui.optionMenu, 0));
        Press(ui.optionMenu, 1);
        Press(ui.materialsMenu, 1);
        Assert.Same(hm[1], Worn(c, "h1").sharedMaterial);
        Assert.Equal(Color.green, Bg(ui.optionMenu, 1));
        Assert.Equal(Color.green, Bg(ui.materialsMenu, 1));
        es.Click(ui.skinBtn.gameObject);
        Engine.Step();
        Press(ui.materialsMenu, 1);   // skin 2: skin 1 is hidden
        // The shown skins are 0 and 2, so the second button applies skin index 2.
        Assert.Equal(2, c.GetSkin());
        Assert.Equal(Color.green, Bg(ui.materialsMenu, 1));
        Assert.Same(mm[1], Worn(c, "mouth").sharedMaterial);
    }

    [Fact]
    public void LOOK6_CreatorTurnAndSize()
    {
        var c = Body(Options(Mats("skin", 1), new[] { Part("h", Hair) }));
        var ui = Creator(c);
        ui.SetSize(1.2f);
        // Vertical input alone must leave the platform unturned.
        InputAction.SetValue("Gameplay/SecondaryMovement", new Vector2(0, 1));
        Engine.Run(.5f);
        Assert.True(Quaternion.identity == ui.platform.rotation);
        InputAction.SetValue("Gameplay/SecondaryMovement", new Vector2(1, 0));
        Engine.Run(1);
        // 310 equals -50 degrees, so one second of full right input turns the platform 50 degrees
        // toward negative y.
        Assert.Equal(310, ui.platform.eulerAngles.y, 2);
        // SetSize scales the character uniformly.
        Assert.Equal(Vector3.one * 1.2f, c.transform.localScale);
    }

    [Fact]
    public void LOOK7_StartTheGameWithTheLook()
    {
        var gm = Game();
        // introText2 is registered as an empty scene so the game can load it.
        Engine.RegisterScene("introText2", () => { });
        var c = Body(Options(Mats("skin", 2), new[] { Part("h", Hair, true, Mats("hair", 2)) }));
        var ui = Creator(c);
        Engine.Step();
        ui.SaveChara();
        // SaveChara alone does not fill the options handed to the game.
        Assert.Null(GameManager.chosenCharacterOptions);
        c.ApplySkin(1);
        // Options stored here must include the skin change made after SaveChara.
        ui.StartGame();
        Assert.Equal(JsonUtility.ToJson(c.GetChosenOptions()), JsonUtility.ToJson(GameManager.chosenCharacterOptions));
        Assert.True(gm.transitioning);
        Engine.Step(5);
        // After five steps the transition has finished on the registered scene.
        Assert.Equal("introText2", SceneManager.GetActiveScene().name);
        Assert.False(gm.transitioning);
    }

    [Fact]
    public void LOOK8_CharacterThumbnails()
    {
        var c = Body(Options(Mats("skin", 2), new[] { Part("h", Hair, true, Mats("hair", 1)) }));
        var data = Prefabs.Asset<SharedData>("SharedData");
        foreach (var n in new[] { "ANNA", "BOB" })
        {
            var p = data.characters[n] = Prefabs.Asset<CharacterProfile>(n);
            p.charaName = n;
            // The skin index is n.Length - 3, which gives ANNA 1 and BOB 0.
            p.chosenOptions = new SerializeableChosenOptions(new List<SerializeableChosenOption> { new SerializeableChosenOption(0, 0, Hair) }, n.Length - 3);
        }
        // The generator dresses the given body from each profile and renders it through the camera
        // into files under the folder name.
        var gen = Make<CharaThumbnailGenerator>(g => { g.cam = Prefabs.Add<Camera>(g.transform, "Cam"); g.chara = c; g.data = data; g.folder = "look8"; });
        string Thumb(string n) => $"{Application.dataPath}\\look8\\thumb_{n}.png";
        try
        {
            for (int run = 0; run < 2; run++)   // a rerun overwrites the same files
            {
                gen.Generate();
                Assert.Equal(400, gen.cam.targetTexture.height);
                // After 0.15 s only ANNA is written. BOB exists early only on the second run, left
                // over from the first pass.
                Engine.Run(.15f);
                Assert.True(File.Exists(Thumb("ANNA")));
                Assert.Equal(run == 1, File.Exists(Thumb("BOB")));
                Engine.Run(.2f);
                Assert.True(File.Exists(Thumb("BOB")));
                // After BOB's picture the body wears BOB's skin index, 0.
                Assert.Equal(0, c.GetSkin());
                Engine.Run(.1f);
                // The count of matching files must stay at two on both runs.
                Assert.Equal(2, Directory.GetFiles(Application.dataPath, "*look8*").Length);
            }
        }
        finally { File.Delete(Thumb("ANNA")); File.Delete(Thumb("BOB")); }
    }

    /// <summary>
    /// Every renderer gets its own named material, so the tests can tell by reference which
    /// material was copied where.
    /// </summary>
    static Face NpcFace(float cleanFaceChance) => Make<Face>(f =>
    {
        SkinnedMeshRenderer R(string n) { var r = Prefabs.Add<SkinnedMeshRenderer>(f.transform, n); r.sharedMaterial = new Material { name = n }; return r; }
        // Each part group has three children named with their index, for example Nose0 to Nose2.
        GameObject[] Parts(string n) => Enumerable.Range(0, 3).Select(i => R(n + i).gameObject).ToArray();
        f.mouthRend = R("Mouth"); f.eyeRend = R("Eyes"); f.skinRend = R("Skin"); f.headRend = R("Head");
        f.noses = Parts("Nose"); f.hairs = Parts("Hair"); f.outfits = Parts("Outfit"); f.appendages = Parts("Appendage"); f.facialHairs = Parts("Beard");
        f.eyes = Mats("eye", 2); f.mouths = Mats("mouth", 2); f.hairMaterials = Mats("hairMat", 3); f.skins = Mats("skin", 3); f.outfitColors = Mats("cloth", 2);
        f.cleanFaceChance = cleanFaceChance;
    });

    [Fact]
    public void LOOK9_RandomNpcFace()
    {
        var face = NpcFace(0);
        // A fixed seed makes the random face repeatable.
        Random.InitState(7);
        face.ChooseRandomFace();
        GameObject Only(GameObject[] parts) => parts.Single(p => p.activeSelf);
        Material M(GameObject g) => g.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        var skin = face.headRend.sharedMaterial;
        // The nose is expected to share the head's skin material.
        Assert.Same(skin, M(Only(face.noses)));
        // The outfit and appendage chosen must sit at the same index in their arrays.
        Assert.Same(face.appendages[Array.IndexOf(face.outfits, Only(face.outfits))], Only(face.appendages));
        Assert.Same(skin, M(Only(face.appendages)));
        // The beard takes the hair's material.
        Assert.Same(M(Only(face.hairs)), M(Only(face.facialHairs)));
        var clean = NpcFace(1);
        // With a clean-face chance of 1, no beard is ever shown, whatever the random state.
        clean.ChooseRandomFace();
        Assert.DoesNotContain(clean.facialHairs, g => g.activeSelf);
    }

    [Fact]
    public void LOOK10_FaceTalksAndBlinks()
    {
        var face = NpcFace(.5f);
        face.ChooseRandomFace();   // the mouth animates the material it now wears
        face.speaking = true;
        var mouth = new List<float>();
        var eyes = new List<float>();
        for (int i = 0; i < 150; i++)
        {
            // Speaking stops before the sixty-first step, so the value recorded on that step is
            // already the closed mouth.
            if (i == 60) face.speaking = false;
            Engine.Step();
            mouth.Add(face.mouthRend.material.GetFloat("currentSprite"));
            eyes.Add(face.eyeRend.material.GetFloat("currentSprite"));
        }
        // The mouth first opens on step 11 or 12 after speaking starts.
        Assert.InRange(mouth.IndexOf(mouth.First(v => v != 0)), 11, 12);
        // Indices 13 to 59 must all be open-mouth sprites 1, 2 or 3.
        Assert.All(mouth.Skip(13).Take(47), v => Assert.Contains(v, new[] { 1f, 2f, 3f }));
        Assert.Equal(0, mouth[60]);
        // The first frame with the eyes closed (sprite 1) must fall between steps 17 and 121.
        int closed = eyes.IndexOf(1);
        Assert.InRange(closed, 17, 121);
        // Each blink holds the closed sprite for 17 to 19 steps.
        Assert.InRange(eyes.Skip(closed).TakeWhile(v => v == 1).Count(), 17, 19);
    }
}
