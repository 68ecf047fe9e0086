/*
 * Places and sizes a sprite speech bubble above a speaker, either around one block of TextMeshPro
 * text or around a vertical list of option labels, and keeps it turned toward the main camera.
 * SetContent and SetOptions both compute the shared size field, which sets the sprite size and the
 * handle position, and also the name label's end position used in PositionName and Update. Options
 * are meant to be used in order: SetOptions creates the labels and a hidden highlight,
 * AllowOptions shows the highlight, ChangeSelectedOption moves it, and EndOptions destroys them
 * all. A coroutine started in OnEnable jitters the characters in ranges switched on and off by
 * shakeSwitches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Cinemachine;
using DG.Tweening;
using Febucci.UI;

public class SpeechBubble : MonoBehaviour
{
    public TextMeshPro text;
    public SpriteRenderer bubble;
    public Transform handle;
    public Transform speaker;
    public TextMeshPro optionText;
    public SpriteRenderer selectBg;
    public Vector3 offset;

    public float padding = 0.25f;

    /// <summary>
    /// Vertical gap added above speaker position plus offset when the bubble is placed.
    /// </summary>
    private float height = 2.2f;

    /// <summary>
    /// Character indices where shaking toggles; {2, 5} shakes characters 2 to 4, and a single entry
    /// shakes from that index to the end.
    /// </summary>
    public List<int> shakeSwitches = new List<int>();

    private SpriteRenderer selectBgInst;
    private TextMeshPro[] optionsText;

    private Vector2 size;

    private bool nameInPlace;
    private Transform nameText;
    private TMP_MeshInfo[] cachedMeshInfo;
    private void OnEnable()
    {
        StartCoroutine(DoShake());
    }
    private void Update()
    {
        // The target shares the bubble's x, so looking away from it only tilts the bubble about
        // its x axis, with its readable side toward the camera.
        Vector3 targetPos = new Vector3(transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
        transform.LookAt(2 * transform.position - targetPos);
        // nameText is set only once PositionName finishes, after which the label is re-pinned
        // every frame.
        if (nameText)
        {
            // Top-left inside corner; with size.x 4, label extents.x 0.5 and padding 0.25, the
            // label centre goes 1.25 left, leaving its left edge 0.25 inside the bubble.
            var localEndPos = Vector3.up * (size.y / 2 - 0.2f) + Vector3.left * (size.x / 2 - nameText.GetComponent<TextMeshPro>().textBounds.extents.x - padding);
            if (nameInPlace)
            {
                nameText.transform.position = transform.TransformPoint(localEndPos);
                nameText.GetComponent<TextMeshPro>().sortingOrder = 10;
            }
        }
    }

    public void SetContent(string newText)
    {
        text.gameObject.SetActive(true);
        text.SetText(newText);

        //Adjust the bubble size to match the text
        text.ForceMeshUpdate();
        cachedMeshInfo = text.textInfo.CopyMeshInfoVertexData();
        // Width is kept between 2.5 and 100, so text 1.6 wide gives 1.6 + 0.5 = 2.1, raised to
        // 2.5; height gains 0.2 when a name label is attached.
        size = new Vector2(Mathf.Clamp(text.textBounds.size.x + padding * 2, 2.5f, 100), text.textBounds.size.y + padding * 2 + (nameText ? 0.2f : 0));
        bubble.size = size;
        // Handle sits just below the bottom edge; the bubble is then lifted by half its height
        // plus height and moved 0.5 along +z.
        handle.localPosition = new Vector3(0.15f, -size.y / 2 - 0.17f);

        //Set position
        transform.position = speaker.position + offset + Vector3.up * (text.textBounds.extents.y + padding + height + (nameText ? 0.1f : 0)) + Vector3.forward * 0.5f;
        Vector3 targetPos = new Vector3(transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
        transform.LookAt(2 * transform.position - targetPos);
    }


    public void SetOptions(string[] options)
    {
        text.gameObject.SetActive(false);
        // With the parent unrotated, each re-parented label keeps the prefab rotation as its local
        // rotation, so it turns with the bubble afterwards.
        transform.rotation = Quaternion.identity;
        optionsText = new TextMeshPro[options.Length];
        // Starting at 2.5 keeps the options bubble at least 2.5 plus both paddings wide.
        float widestOptionSize = 2.5f;
        float verticalArrayStart = options.Length*(.2f)/2f;
        for (int i = 0; i < options.Length; i++)
        {
            TextMeshPro newOption = Instantiate(optionText);
            newOption.transform.parent = transform;
            // Rows are 0.2 apart with option 0 on top; for 3 options the start is 0.3, giving y
            // values 0.1, -0.1 and -0.3.
            newOption.transform.localPosition = new Vector3(0, (options.Length - i - 1) *.2f - verticalArrayStart, 0);
            newOption.SetText(options[i]);
            optionsText[i] = newOption;
            newOption.ForceMeshUpdate();
            if (newOption.textBounds.size.x > widestOptionSize) widestOptionSize = newOption.textBounds.size.x;
        }
        
        // Height is 0.2 per row plus both paddings plus another 0.2.
        size = new Vector2(widestOptionSize + padding * 2, (options.Length * .2f) + padding * 2 + 0.2f);
        bubble.size = size;
        handle.localPosition = new Vector3(0.15f, -size.y / 2 - 0.15f, 0);

        //Set position
        transform.position = speaker.position + offset + Vector3.up * (size.y / 2 + padding + height) + Vector3.forward * 0.5f;
        Vector3 cameraForwardPos = new Vector3(transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
        transform.LookAt(2 * transform.position - cameraForwardPos);
        
        // The highlight is not parented; it starts on the first option, slightly narrower than the
        // bubble, and stays hidden until AllowOptions.
        selectBgInst = Instantiate(selectBg,optionsText[0].transform.position,Quaternion.identity);
        selectBgInst.size = new Vector3(size.x-.05f,.3f,1);
        selectBgInst.gameObject.SetActive(false);
    }

    public void AllowOptions()
    {
        selectBgInst.gameObject.SetActive(true);
        Vector3 targetPos = new Vector3(transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
        // Faces the highlight using the bubble's position, so it tilts the same way as the bubble.
        selectBgInst.transform.LookAt(2 * transform.position - targetPos);
    }

    public void EndOptions()
    {
        // Needs a preceding SetOptions; the optionsText array still holds the destroyed labels
        // afterwards.
        Destroy(selectBgInst.gameObject);
        foreach (var t in optionsText)
        {
            Destroy(t.gameObject);
        }
    }

    public void ChangeSelectedOption(int selected)
    {
        // selected is the index into the order passed to SetOptions; an index outside it throws
        // IndexOutOfRangeException.
        selectBgInst.transform.position = optionsText[selected].transform.position;
    }
    public IEnumerator PositionName(Transform nameText)
    {
        // While sliding, Update leaves the label alone because nameInPlace is false.
        nameInPlace = false;
        var localEndPos = Vector3.up * (size.y / 2 - 0.2f) + Vector3.left * (size.x / 2 - nameText.GetComponent<TextMeshPro>().textBounds.extents.x - padding);
        Vector3 startPos = nameText.position;
        float timer = 0;
        while (timer <= 1)
        {
            // Timer grows four times faster than real time, so the slide lasts about a quarter
            // second; the end point is recomputed each frame so a moving bubble is followed.
            timer += Time.deltaTime * 4;
            nameText.position = Vector3.Lerp(startPos, transform.TransformPoint(localEndPos), timer);
            yield return null;
        }

        // From here Update keeps the label pinned; sorting order 10 draws it over the bubble.
        this.nameText = nameText;
        nameInPlace = true;
        nameText.position = transform.TransformPoint(localEndPos);
        nameText.GetComponent<TextMeshPro>().sortingOrder = 10;
    }

    private struct VertexAnim
    {
        public float angleRange;
        public float angle;
        public float speed;
    }

    private IEnumerator DoShake()
    {
        text.ForceMeshUpdate();
        TMP_TextInfo textInfo = text.textInfo;

        int loopCount = 0;

        // One set of random values per character index, up to 1024.
        var vertexAnim = new VertexAnim[1024];
        for (int i = 0; i < 1024; i++)
        {
            vertexAnim[i].angleRange = UnityEngine.Random.Range(10f, 25f);
            vertexAnim[i].speed = UnityEngine.Random.Range(1f, 3f);
        }

        // Vertices are copied here and again by SetContent. Each pass starts from these copies, so
        // the random offsets never add up.
        cachedMeshInfo = textInfo.CopyMeshInfoVertexData();

        while (true)
        {
            int characterCount = textInfo.characterCount;
            // Empty text is rechecked every 0.25 s; characterCount is read each pass, so new
            // content is picked up.
            if (characterCount == 0)
            {
                yield return new WaitForSeconds(0.25f);
                continue;
            }

            bool shouldDo = false;

            for (int i = 0; i < characterCount; i++)
            {
                if (shakeSwitches.Contains(i))
                {
                    shouldDo = !shouldDo;
                }

                if (!shouldDo) continue;

                // Characters without a visible quad, such as spaces, are skipped but still count
                // toward the toggles.
                if (!textInfo.characterInfo[i].isVisible)
                    continue;

                var vertAnim = vertexAnim[i];

                var materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
                var vertexIndex = textInfo.characterInfo[i].vertexIndex;

                // Get the cached vertices of the mesh used by this text element (character or sprite).
                var src = cachedMeshInfo[materialIndex].vertices;
                // Midpoint of two opposite corners of the character quad, with z dropped by the
                // Vector2 cast.
                Vector3 center = (Vector2)((src[vertexIndex] + src[vertexIndex + 2]) / 2);

                // Get a reference to the vertex array in the TMP_MeshInfo of the current material (a character could be using a different material).
                var dst = textInfo.meshInfo[materialIndex].vertices;

                // Moving the quad to the origin makes the rotation below turn the character about
                // its own centre.
                dst[vertexIndex + 0] = src[vertexIndex + 0] - center;
                dst[vertexIndex + 1] = src[vertexIndex + 1] - center;
                dst[vertexIndex + 2] = src[vertexIndex + 2] - center;
                dst[vertexIndex + 3] = src[vertexIndex + 3] - center;

                vertAnim.angle = Mathf.SmoothStep(-vertAnim.angleRange, vertAnim.angleRange, Mathf.PingPong(loopCount / 25f * vertAnim.speed, 1f));

                // A fresh random offset of up to 0.01 and turn of up to 5 degrees each pass makes
                // the characters jitter rather than sway.
                Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(UnityEngine.Random.Range(-.01f, .01f), UnityEngine.Random.Range(-.01f, .01f), 0), Quaternion.Euler(0, 0, UnityEngine.Random.Range(-5f, 5f)), Vector3.one);

                dst[vertexIndex + 0] = matrix.MultiplyPoint3x4(dst[vertexIndex + 0]);
                dst[vertexIndex + 1] = matrix.MultiplyPoint3x4(dst[vertexIndex + 1]);
                dst[vertexIndex + 2] = matrix.MultiplyPoint3x4(dst[vertexIndex + 2]);
                dst[vertexIndex + 3] = matrix.MultiplyPoint3x4(dst[vertexIndex + 3]);

                // Moves the turned quad back to where the character sits.
                dst[vertexIndex + 0] += center;
                dst[vertexIndex + 1] += center;
                dst[vertexIndex + 2] += center;
                dst[vertexIndex + 3] += center;


                vertexAnim[i] = vertAnim;
            }

            // Upload the mesh with the revised information
            for (int i = 0; i < textInfo.meshInfo.Length; i++)
            {
                // Pushes the edited vertices into each material's mesh and redraws it.
                textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                text.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
            }

            loopCount++;
            // Realtime wait keeps the shaking going while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }
}
