/*
 * Randomizes a character's look and animates its eyes and mouth through a shader float named
 * currentSprite. ChooseRandomFace picks one option from each array, shows only the chosen nose,
 * hair, outfit and facial hair, and applies matching hair, skin and outfit materials. Update
 * cycles random mouth frames while speaking is true, and a coroutine started in Awake blinks the
 * eyes at random intervals. The mouth material is cached in a field, so it must be refreshed
 * whenever the mouth renderer's material changes.
 */
using System.Collections;
using UnityEngine;

public class Face : MonoBehaviour
{
    public SkinnedMeshRenderer mouthRend;
    public SkinnedMeshRenderer eyeRend;
    public SkinnedMeshRenderer skinRend;
    public SkinnedMeshRenderer headRend;
    public GameObject[] noses;
    public GameObject[] hairs;
    public GameObject[] outfits;
    public GameObject[] appendages;
    public GameObject[] facialHairs;
    public Material[] eyes;
    public Material[] mouths;
    public Material[] hairMaterials;
    public Material[] skins;
    public Material[] outfitColors;
    public float cleanFaceChance = .5f;

    public bool speaking = false;
    public float timeBetweenSpeakingFrames = .2f;

    private int speakingSpriteNum;
    /// <summary>
    /// Mouth frame values picked at random while speaking; frame 0 is what is shown when not
    /// speaking.
    /// </summary>
    private int[] speakingSequence = {3, 2, 1};
    private float timer;

    private Material mouth;

    private void Awake() {
        // Cached here and again when ChooseRandomFace swaps the material. Update writes speaking frames to it.
        mouth = mouthRend.material;

        // For blinking
        StartCoroutine(RandomBlink());
    }

    public void ChooseRandomFace() {
        int nose = Random.Range(0, noses.Length);
        int hair = Random.Range(0, hairs.Length);
        int eye = Random.Range(0, eyes.Length);
        int mouth = Random.Range(0, mouths.Length);
        int hairMat = Random.Range(0, hairMaterials.Length);
        int skin = Random.Range(0, skins.Length);
        int outfit = Random.Range(0, outfits.Length);
        int outfitColor = Random.Range(0, outfitColors.Length);

        for (int i = 0; i < noses.Length; i++) {
            noses[i].SetActive(i == nose);
        }

        for (int i = 0; i < hairs.Length; i++) {
            hairs[i].SetActive(i == hair);
            hairs[i].GetComponent<SkinnedMeshRenderer>().material = hairMaterials[hairMat];
        }

        for (int i = 0; i < outfits.Length; i++) {
            outfits[i].SetActive(i == outfit);
            // appendages is indexed by the outfit index, so it needs at least as many entries as
            // outfits; each appendage takes the skin material.
            appendages[i].SetActive(i == outfit);
            outfits[i].GetComponent<SkinnedMeshRenderer>().material = outfitColors[outfitColor];
            appendages[i].GetComponent<SkinnedMeshRenderer>().material = skins[skin];
        }

        // With the default 0.5, roughly half of faces get one facial hair; otherwise every facial
        // hair is hidden.
        if (Random.value > cleanFaceChance) {
            int facialHair = Random.Range(0, facialHairs.Length);

            for (int i = 0; i < facialHairs.Length; i++) {
                facialHairs[i].SetActive(i == facialHair);
                facialHairs[i].GetComponent<SkinnedMeshRenderer>().material = hairMaterials[hairMat];
            }
        } else {
            for (int i = 0; i < facialHairs.Length; i++) {
                facialHairs[i].SetActive(false);
            }
        }
        
        eyeRend.material = eyes[eye];
        mouthRend.material = mouths[mouth];
        // Re-caching keeps Update writing to the new mouth material instead of the replaced one.
        this.mouth = mouthRend.material;
        headRend.material = skins[skin];
        noses[nose].GetComponent<SkinnedMeshRenderer>().material = skins[skin];
    }

    void Update()
    {
        if (speaking) {
            timer += Time.deltaTime;
            if (timer >= timeBetweenSpeakingFrames) {
                // Subtracting keeps leftover time, e.g. a timer of 0.25 with a 0.2 interval leaves
                // 0.05 toward the next frame.
                timer -= timeBetweenSpeakingFrames;
                speakingSpriteNum = Random.Range(0, speakingSequence.Length);
                mouth.SetFloat("currentSprite", speakingSequence[speakingSpriteNum]);
            }
        } else {
            timer = 0;
            mouth.SetFloat("currentSprite", 0);
        }
    }

    // Blinking
    IEnumerator RandomBlink() {
        while (true) {
            // Eyes stay on frame 0 for 0.3 to 2 s, then show frame 1 for 0.3 s.
            yield return new WaitForSeconds(Random.Range(.3f, 2f));
            eyeRend.material.SetFloat("currentSprite", 1);
            yield return new WaitForSeconds(.3f);
            eyeRend.material.SetFloat("currentSprite", 0);
        }
    }
}
