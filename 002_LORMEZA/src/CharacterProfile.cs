/*
 * Asset for one character, holding names, bio fields, portrait, scale, display flags, signature
 * emote, voice, font and saved character-creator choices. It only holds data and has no behaviour.
 */
using UnityEngine;
using LORMEZA;

[CreateAssetMenu(fileName = "CharacterProfile", menuName = "ScriptableObjects/CharacterProfile")]
public class CharacterProfile : ScriptableObject
{
    public string charaName = "NAME";
    public string backupName = "OTHERNAME";
    public string profession = "N/A";
    public string age = "25";
    public string interests = "None";
    public string dislikes = "None";
    [TextArea (10,40)]
    public string body = "Insert long description here.";
    public Sprite headImage;
    public bool showName = true;
    public float size = 1f;
    public bool showBio = true;

    public string signatureEmote = "default";
    public VoiceSet voice;
    public TMPro.TMP_FontAsset font;
    public CharacterCreator.SerializeableChosenOptions chosenOptions;
}
