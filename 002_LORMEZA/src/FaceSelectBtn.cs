/*
 * Portrait button in a character-select grid. Set fills it with a profile and unlocks it. UI
 * selection events then toggle its highlight frame and drive the shared Bio panel, showing the
 * profile when unlocked and hiding it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FaceSelectBtn : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public Bio bio;

    public CharacterProfile profile;

    public Image headImage;

    public bool unlocked;

    public GameObject selectedFrame;
    public Selectable selectable;

    /// <summary>
    /// This is the only method here that sets unlocked to true.
    /// </summary>
    public void Set(Bio bio, CharacterProfile profile)
    {
        this.bio = bio;
        this.profile = profile;
        headImage.sprite = profile.headImage;
        unlocked = true;
    }

    public void Start()
    {
        if (unlocked)
        {
            headImage.sprite = profile.headImage;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        selectedFrame.SetActive(true);
        // A locked button still shows its frame, but it clears the bio rather than revealing the
        // profile.
        if (unlocked)
        {
            bio.SetBio(profile);
        }
        else
        {
            bio.HideBio();
        }
    }

    public void OnDeselect(BaseEventData data)
    {
        selectedFrame.SetActive(false);
    }
}
