/*
 * Shows character bios in a submenu: a grid of face buttons, one per character flagged with
 * showBio, where only names in the player's unlocked list are visible. SetBio turns on the preview
 * camera, builds the 3D preview from the profile's options, plays its signature emote, fills the
 * labels and substitutes character names into the body text. Hidden buttons break automatic arrow
 * navigation, so navigation is rebuilt by hand as a five-column grid after each visibility change.
 * The faceBtns dictionary, keyed by character name, is shared by BuildGrid, FixVisibility and
 * FixNavigation.
 */
using HelperFunctions;
using LORMEZA;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class Bio : SubMenu
{
    public CharacterCreator.CreatedCharacter charaPreview;
    public TMP_Text nameText;
    public GameObject characCam;
    public TextMeshProUGUI professionLabel;
    public TextMeshProUGUI ageLabel;
    public TextMeshProUGUI interestsLabel;
    public TextMeshProUGUI dislikesLabel;
    public TextMeshProUGUI longDescription;
    public RectTransform gridHolder;
    public FaceSelectBtn faceSelectBtn;
    public Selectable backBtn;
    Dictionary<string, FaceSelectBtn> faceBtns = new Dictionary<string, FaceSelectBtn>();

    /// <summary>
    /// The grid is built first, then HideBio clears the labels and turns the preview camera off, so
    /// the menu opens with no bio shown.
    /// </summary>
    void Start()
    {
        BuildGrid();
        HideBio();
    }

    public void SetBio(CharacterProfile profile)
    {
        characCam.SetActive(true);

        charaPreview.Generate(profile.chosenOptions);
        charaPreview.animator.CrossFade(profile.signatureEmote, 0);
        nameText.SetText(profile.charaName);
        // Each label is a bold size-30 heading with the value on the next line.
        professionLabel.SetText($"<b><size=30>Profession:</size></b>\n{profile.profession}");
        ageLabel.SetText($"<b><size=30>Age:</size></b>\n{profile.age}");
        interestsLabel.SetText($"<b><size=30>Interests:</size></b>\n{profile.interests}");
        dislikesLabel.SetText($"<b><size=30>Dislikes:</size></b>\n{profile.dislikes}");

        longDescription.SetText(ReplaceNames(profile.body));
      

    }

    /// <summary>
    /// Regex.Matches is bound to the original string, and Replace swaps every copy of a placeholder
    /// at once. For example, in "{ally} met {ally}" both are replaced on the first match, and the
    /// second match finds nothing left to replace.
    /// </summary>
    string ReplaceNames(string input)
    {
        //for each occurence of {x}, replace with the correct character name stored at that index.
        foreach (Match match in Regex.Matches(input, @"\{[A-Za-z]*\}").Cast<Match>())
        {
            // Drops the braces, so "{ally}" becomes "ally".
            var matchedReference = match.Value.Substring(1,match.Value.Length-2);
            var replacement = GameManager.CharaName(matchedReference);
            input = input.Replace(match.Value, replacement);
        }
        return input;
    }

    void BuildGrid()
    {
        var bios = GameManager.instance.sharedData.characters.Where(x => x.Value.showBio).ToArray();
        foreach (var item in bios)
        {
            var newBtn = Instantiate(faceSelectBtn, gridHolder);
            newBtn.Set(this, item.Value);
            // Dictionary.Add throws on a duplicate key, so shown characters need distinct
            // charaName values.
            faceBtns.Add(item.Value.charaName, newBtn);
            if(! GameManager.instance.playerData.biosUnlocked.Contains(item.Value.charaName))
            {
                newBtn.gameObject.SetActive(false);
            }
        }

        FixNavigation();
    }

    /// <summary>
    /// Hides every button, then re-shows the unlocked ones, so bios unlocked after BuildGrid
    /// appear. Unlocked names without a button are skipped.
    /// </summary>
    void FixVisibility()
    {
        foreach (var btn in faceBtns.Values)
        {
            btn.gameObject.SetActive(false);
        }
        foreach(var name in GameManager.instance.playerData.biosUnlocked)
        {
            if(faceBtns.ContainsKey(name))
            {
                faceBtns[name].gameObject.SetActive(true);
            }
        }
        FixNavigation();
    }

    /// <summary>
    /// Active buttons are laid out row-major, five per row (row = i / 5, col = i % 5). With 7
    /// active buttons, index 5 has no left neighbour, its right is 6, its up is 0 and its down is
    /// null. Index 1 goes up to backBtn and down to 6. Index 2 has no down because 2 &gt; 7 - 6.
    /// </summary>
    void FixNavigation()
    {
        //arrow navigation skip invisible elements -_-
        var activeBtns = faceBtns.Values.Where(x => x.gameObject.activeSelf).ToArray();
        for (int i = 0; i < activeBtns.Length; i++)
        {
            var row = i / 5;
            var col = i % 5;
            activeBtns[i].selectable.navigation = new Navigation()
            {
                selectOnLeft = col == 0 ? null : activeBtns[i - 1].selectable,
                selectOnRight = col == 4 || i > activeBtns.Length - 2 ? null : activeBtns[i+1].selectable,
                selectOnUp = row == 0 ?  backBtn : activeBtns[i-5].selectable,
                selectOnDown = (i > activeBtns.Length - 6) ?  null : activeBtns[i+5].selectable,
                 mode = Navigation.Mode.Explicit

            };
        }
        // The back button only navigates down, to the first visible face. With none visible, it
        // becomes the default selection itself.
        backBtn.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = activeBtns.Length == 0 ? null : activeBtns[0].selectable
        };
        defaultSelected = activeBtns.Length == 0 ?  backBtn : activeBtns[0].selectable;
    }

    /// <summary>
    /// Visibility and navigation are refreshed every time the menu opens.
    /// </summary>
    public override void Show()
    {
        base.Show();
        FixVisibility();
    }

    public void HideBio()
    {
        professionLabel.SetText("");
        ageLabel.SetText("");
        interestsLabel.SetText("");
        dislikesLabel.SetText("");
        longDescription.SetText("");
        characCam.SetActive(false);
    }
}
