/*
 * A Yarn dialogue view that keeps a speech bubble in screen-space UI beside a world target. While
 * updatePos is set, Update runs Reposition every frame. Reposition projects the target through
 * Camera.main and runs a handle out at defaultAngle. It then places the text box at the handle's
 * end, bending the angle when the box would cross the top, left or right screen edge. RunLine and
 * SetContent put in text, size textBox around it, refresh cachedMeshInfo and reposition.
 * SetOptions builds a vertical option list with a highlight that ChangeSelectedOption moves.
 * DoShake, started in OnEnable, jiggles characters selected by shakeSwitches, and PositionName
 * adds a speaker name label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Febucci.UI.Core;
using Yarn;
using UnityEngine;
using Yarn.Unity;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace LORMEZA
{
    public class SpeechBubbleNew : DialogueViewBase
    {
        /// <summary>
        /// World-space distance from the target's center to the handle's start, measured along the
        /// handle direction.
        /// </summary>
        public float startDistance = .5f;
        /// <summary>
        /// Degrees from straight up; positive angles point right and negative point left, so -30
        /// aims up and to the left.
        /// </summary>
        public float defaultAngle = -30f;
        /// <summary>
        /// Handle length in screen pixels, before the box is attached.
        /// </summary>
        public float handleLength = 50f;
        /// <summary>
        /// Space in canvas units added on each side of the text when the box is sized.
        /// </summary>
        public float padding = 10;
        /// <summary>
        /// Extra box height reserved for the speaker name, applied only while nameText is set.
        /// </summary>
        public float nameSpace = 30;
        public Vector3 targetOffset = Vector3.zero;
        public float minWidth = 100;
        public Canvas canvas;
        public RectTransform handle, handleFore, textBox;
        public TextMeshProUGUI text;
        public Transform target;
        public bool updatePos = true;
        public Vector3 offset;
        public Transform speaker;
        public TextMeshProUGUI optionText;
        public Image selectBg;
        /// <summary>
        /// Character indices where shaking flips on or off; {3, 7} shakes characters 3 to 6.
        /// </summary>
        [HideInInspector]public List<int> shakeSwitches = new List<int>();
        /// <summary>
        /// textBox size in screen pixels (sizeDelta times scaleFactor), refreshed by Reposition and
        /// read by DistToEdgeOfBox.
        /// </summary>
        Vector2 boxSize;
        RectTransform textRect;
        private TextMeshProUGUI[] optionsText;
        private Image selectBgInst;
        /// <summary>
        /// Unshaken vertex positions; each shake step starts from these, so the random offsets
        /// never add up over time.
        /// </summary>
        private TMP_MeshInfo[] cachedMeshInfo;
        public RectTransform speechNameTextPref, speechNameText;

        void OnEnable()
        {
            StartCoroutine(DoShake());
        }

        void Reposition()
        {

            boxSize = textBox.sizeDelta * canvas.scaleFactor;
            textRect = text.GetComponent<RectTransform>();

            // Moves the box center past the handle end by this much, so the box edge rather than
            // its center meets the handle.
            float dist = DistToEdgeOfBox(defaultAngle * Mathf.Deg2Rad); //Distance from box handle to edge of box

            float angle = Mathf.Deg2Rad * defaultAngle;
            // Sine gives x and cosine gives y, so the angle is measured clockwise from straight
            // up.
            Vector2 angleDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
            Vector2 halfExtent = boxSize / 2;

            //Calculations
            Vector3 targetCenter = target.TransformPoint(targetOffset);

            Vector2 screenOrigin = Camera.main.WorldToScreenPoint(targetCenter);
            // Only x and y of angleDir are used, so the start point is offset in the world XY
            // plane and then projected.
            Vector2 screenStart = Camera.main.WorldToScreenPoint(targetCenter + (Vector3)(angleDir * startDistance));
            Vector2 screenEnd = screenStart + angleDir * handleLength;

            Vector2 boxPos = screenEnd + angleDir * dist;

            //Box is out of bounds relative to top of screen
            float testBoxTopPos = boxPos.y + halfExtent.y;
            bool boxOutOfBounds = false;
            if (testBoxTopPos > Screen.height)
            {
                boxOutOfBounds = true;

                float screenDist = Vector2.Distance(screenOrigin, screenEnd);
                // Vertical room between the target and the lowest box position that still keeps
                // the box below the top edge; a negative value means the target is too high.
                float distBelow = Screen.height - boxSize.y - screenOrigin.y;
                float extraDist;
                float maxDist = Mathf.Sqrt(halfExtent.x * halfExtent.x + halfExtent.y * halfExtent.y);
                float testDist = Vector3.Distance(screenOrigin, screenStart);
                if (distBelow >= 0) //Do-able
                {
                    // The extra spacing grows with half the box height relative to that room and
                    // is capped at the box's half-diagonal; with halfExtent.y 50, screenDist 300
                    // and distBelow 100 the result is 150 before the cap.
                    extraDist = Mathf.Clamp((halfExtent.y * screenDist) / distBelow, 0, maxDist);
                    // Arcsine of the vertical rise over the total length gives the tilt above
                    // horizontal; it is then turned into an angle from vertical and negated, so
                    // the box leans left.
                    float newAngle = Mathf.Asin((distBelow + halfExtent.y) / (screenDist + extraDist));
                    newAngle = 90 * Mathf.Deg2Rad - newAngle;
                    angle = -newAngle;
                    angleDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                    screenStart = Camera.main.WorldToScreenPoint(targetCenter + (Vector3)(angleDir * startDistance));
                    screenEnd = screenStart + angleDir * handleLength;
                    boxPos = screenEnd + angleDir * extraDist;
                }
                else //Flip to left
                {
                    // The box is pinned flush with the top edge and shifted left of the target by
                    // the start offset, the handle length and the half-diagonal, and the handle is
                    // then re-aimed at it.
                    boxPos = new Vector2(screenOrigin.x - testDist - handleLength - maxDist, Screen.height - halfExtent.y);
                    // SignedAngle from the direction to up is negative for left-leaning
                    // directions, which matches the sine/cosine convention used for angle.
                    float newAngle = Vector2.SignedAngle((boxPos - screenOrigin).normalized, Vector2.up);
                    angle = Mathf.Deg2Rad * newAngle;
                    angleDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                    screenStart = Camera.main.WorldToScreenPoint(targetCenter + (Vector3)(angleDir * startDistance));
                }
            }

            //Re-adjust angle if out of bounds on left or right side
            if (boxPos.x - halfExtent.x < 0)
            {
                // A box that was already bent away from the top is mirrored across the target's x,
                // and the angle sign is flipped.
                if (boxOutOfBounds)
                {
                    angle *= -1;
                    angleDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                    screenStart = Camera.main.WorldToScreenPoint(targetCenter + (Vector3)(angleDir * startDistance));
                    boxPos = new Vector2(screenOrigin.x + (screenOrigin.x - boxPos.x), boxPos.y);
                }

                // If the box still overflows, it is clamped to touch the left edge and the handle
                // is re-aimed at the clamped center.
                if (boxPos.x - halfExtent.x < 0)
                {
                    boxPos = new Vector2(halfExtent.x, boxPos.y);
                    var newAngle = Vector2.SignedAngle((boxPos - screenOrigin).normalized, Vector2.up);
                    angle = Mathf.Deg2Rad * newAngle;
                    angleDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                    screenStart = Camera.main.WorldToScreenPoint(targetCenter + (Vector3)(angleDir * startDistance));
                }
            }
            else if (boxPos.x + halfExtent.x > Screen.width)
            {
                // Right overflow is handled by clamping the box against the right edge and
                // re-aiming the handle.
                boxPos = new Vector2(Screen.width - halfExtent.x, boxPos.y);
                var newAngle = Vector2.SignedAngle((boxPos - screenOrigin).normalized, Vector2.up);
                angle = Mathf.Deg2Rad * newAngle;
                angleDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                screenStart = Camera.main.WorldToScreenPoint(targetCenter + (Vector3)(angleDir * startDistance));
            }


            // The handle runs from its start to the box center, and the box drawn over it hides
            // the far end; the pixel length is converted to canvas units.
            float distAway = Vector3.Distance(screenStart, boxPos);
            handle.sizeDelta = new Vector2(handle.sizeDelta.x, distAway / canvas.scaleFactor);
            handleFore.sizeDelta = handle.sizeDelta;

            handle.anchoredPosition = ScreenSpaceToUISpace(screenStart);
            handleFore.anchoredPosition = handle.anchoredPosition;

            // Rotating about back turns the handle clockwise by the angle, matching angleDir.
            handle.rotation = Quaternion.Euler(Vector3.back * Mathf.Rad2Deg * angle);
            handleFore.rotation = handle.rotation;

            textBox.anchoredPosition = ScreenSpaceToUISpace(boxPos);
            // With a name shown, the text drops half of nameSpace so it is centered in the area
            // below the name.
            textRect.anchoredPosition = textBox.anchoredPosition + Vector2.down * (nameText ? nameSpace / 2 : 0);

            if(speechNameText)
            {
                speechNameText.anchoredPosition = textBox.anchoredPosition;
            }
        }

        private void Update()
        {
            if(updatePos)
                Reposition();
        }

        public void AllowOptions()
        {
            // The highlight exists only after SetOptions has created it.
            selectBgInst.gameObject.SetActive(true);
        }

        public void ChangeSelectedOption(int selected)
        {
            // Out-of-range indices stick to the ends; with 3 options, -1 becomes 0 and 5 becomes
            // 2.
            selected = Mathf.Clamp(selected, 0, optionsText.Length-1);

            selectBgInst.GetComponent<RectTransform>().anchoredPosition =
                optionsText[selected].GetComponent<RectTransform>().anchoredPosition;
        }

        public void EndOptions()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Re-centers on the screen middle and divides by the canvas scale; on 1920x1080 at scale
        /// 2, (1160, 540) becomes (100, 0). This treats anchored positions as relative to the
        /// screen center.
        /// </summary>
        Vector2 ScreenSpaceToUISpace(Vector2 screenSpace)
        {
            float ch = Screen.height;
            float cw = Screen.width;
            var recenteredScreenSpace = new Vector2(screenSpace.x - cw / 2, screenSpace.y - ch / 2);
            float sf = canvas.scaleFactor;
            return recenteredScreenSpace / sf;
        }

        /// <summary>
        /// Inverse of ScreenSpaceToUISpace: scales up, then shifts back from the screen center.
        /// </summary>
        Vector2 AnchoredPosToScreenSpace(Vector2 anchoredPos)
        {
            float ch = Screen.height;
            float cw = Screen.width;
            float sf = canvas.scaleFactor;
            float sfx = anchoredPos.x * sf;
            float sfy = anchoredPos.y * sf;
            return new Vector2(sfx + cw / 2, sfy + ch / 2);
        }
        
        //Gets distance from middle of box down handle to box's edge in pixels
        float DistToEdgeOfBox(float angle)
        {
            Vector2 extent = boxSize / 2;
            // angle is in radians and expected to be zero or negative. Below the corner angle the
            // ray leaves through the top edge, otherwise through the side. For a 200x100 box the
            // corner is about 63.4 degrees, so -30 degrees gives 50 / cos 30 ≈ 57.7.
            if (-angle < Mathf.Atan2(extent.x, extent.y))
            {
                return extent.y / Mathf.Cos(-angle);
            }
            else
            {
                return extent.x / Mathf.Cos(90 * Mathf.Deg2Rad + angle);
            }
        }

        public void SetOptions(string[] options)
        {
            // The canvas is looked up here, so Reposition can use its scaleFactor for bubbles
            // built through this path.
            canvas = GameManager.instance.ui.GetComponent<Canvas>();
            transform.rotation = Quaternion.identity;
            
            optionsText = new TextMeshProUGUI[options.Length];
            float width = 350;
            // Options are centered on the text; with 3 options, half is 1, so the y values are 30,
            // 0 and -30.
            float half = (float)(options.Length - 1) / 2;
            float spacing = 30;
            for (int i = 0; i < options.Length; i++)
            {
                var opt = Instantiate(optionText);
                opt.transform.SetParent(text.transform, false);
                opt.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(0, half * spacing - i * spacing);
                opt.GetComponent<RectTransform>().sizeDelta =
                    new Vector2(width, options.Length * spacing);
                opt.SetText(options[i]);
                optionsText[i] = opt;
                opt.ForceMeshUpdate();
                // Width starts at 350 and grows to the widest option's rendered text.
                if (opt.textBounds.size.x > width)
                    width = opt.textBounds.size.x;
            }
            // Height is the gaps between option centers plus one line's height, padding on both
            // sides and nameSpace; optionsText[0] requires at least one option.
            textBox.sizeDelta = new Vector2(width + padding * 2, (optionsText.Length - 1) * spacing + optionsText[0].bounds.extents.y * 2 + padding * 2 + nameSpace);

            selectBgInst = Instantiate(selectBg);
            selectBgInst.transform.SetParent(text.transform, false);
            selectBgInst.GetComponent<RectTransform>().anchoredPosition =
                optionsText[0].GetComponent<RectTransform>().anchoredPosition;
            selectBgInst.GetComponent<RectTransform>().sizeDelta = new Vector2(
                textBox.sizeDelta.x - padding, spacing);
            // Moving the highlight to first sibling draws it behind the option labels.
            selectBgInst.transform.SetAsFirstSibling();

            Reposition();
        }

        IEnumerator DoShake()
        {
            yield return null;
            text.ForceMeshUpdate();
            TMP_TextInfo textInfo = text.textInfo;
            int loopCount = 0;
            // Random rotation range and speed for each character index, up to 1024 characters.
            VertexAnim[] vertexAnim = new VertexAnim[1024];
            for (int i = 0; i < 1024; i++)
            {
                vertexAnim[i].angleRange = UnityEngine.Random.Range(10f, 25f);
                vertexAnim[i].speed = UnityEngine.Random.Range(1f, 3f);
            }
            // Vertices are cached here and again whenever RunLine or SetContent sets new text.
            cachedMeshInfo = textInfo.CopyMeshInfoVertexData();
            while (true)
            {
                int characterCount = textInfo.characterCount;
                // Empty text is checked again every quarter second without touching meshes.
                if (characterCount == 0)
                {
                    yield return new WaitForSeconds(0.25f);
                    continue;
                }

                bool toggle = false;
                for (int i = 0; i < characterCount; i++)
                {
                    if (shakeSwitches.Contains(i))
                        toggle = !toggle;

                    if (toggle && textInfo.characterInfo[i].isVisible)
                    {
                        VertexAnim vertAn = vertexAnim[i];
                    
                        int materialReferenceIndex = textInfo.characterInfo[i].materialReferenceIndex;
                        int vertexIndex = textInfo.characterInfo[i].vertexIndex;
                        Vector3[] sourceVertices = cachedMeshInfo[materialReferenceIndex].vertices;
                        // The pivot is the midpoint of the quad's first and third vertices.
                        Vector2 charMidBasline = (sourceVertices[vertexIndex] + sourceVertices[vertexIndex + 2]) / 2;
                        Vector3 offset = charMidBasline;
                        Vector3[] destinationVertices = textInfo.meshInfo[materialReferenceIndex].vertices;
                        // Each quad is moved to the pivot, given a small random shift (±0.01) and
                        // rotation (±5 degrees), and moved back.
                        destinationVertices[vertexIndex] = sourceVertices[vertexIndex] - offset;
                        destinationVertices[vertexIndex + 1] = sourceVertices[vertexIndex + 1] - offset;
                        destinationVertices[vertexIndex + 2] = sourceVertices[vertexIndex + 2] - offset;
                        destinationVertices[vertexIndex + 3] = sourceVertices[vertexIndex + 3] - offset;

                        vertAn.angle = Mathf.SmoothStep(-vertAn.angleRange, vertAn.angleRange, Mathf.PingPong(loopCount / 25f * vertAn.speed, 1f));
                        Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(UnityEngine.Random.Range(-.01f, .01f), UnityEngine.Random.Range(-.01f, .01f), 0), Quaternion.Euler(0, 0, UnityEngine.Random.Range(-5f, 5f)), Vector3.one);

                        destinationVertices[vertexIndex] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex]);
                        destinationVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 1]);
                        destinationVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 2]);
                        destinationVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 3]);

                        destinationVertices[vertexIndex] += offset;
                        destinationVertices[vertexIndex + 1] += offset;
                        destinationVertices[vertexIndex + 2] += offset;
                        destinationVertices[vertexIndex + 3] += offset;

                        vertexAnim[i] = vertAn;
                    }
                }
            

                // Every sub-mesh gets its vertices written back, because characters can use
                // different materials.
                for (int i = 0; i < textInfo.meshInfo.Length; i++)
                {
                    textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                    text.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
                }

                loopCount += 1;
                // Real-time waiting keeps the shake going at 0.1-second steps whatever
                // Time.timeScale is.
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        struct VertexAnim
        {
            public float angleRange;
            public float angle;
            public float speed;
        }
        
        public override void RunLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            text.gameObject.SetActive(true);
            text.SetText(dialogueLine.Text.Text);
            text.ForceMeshUpdate();
            // Re-caching makes the shake use the new glyph positions instead of those of the
            // previous line.
            cachedMeshInfo = text.textInfo.CopyMeshInfoVertexData();
            textBox.sizeDelta =
                new Vector2(Mathf.Clamp(text.bounds.size.x + padding * 2, minWidth, Mathf.Infinity), text.bounds.size.y + padding * 2 + (nameText ? nameSpace : 0));
            textBox.ForceUpdateRectTransforms();
            Reposition();

            // The runner is told the line is finished as soon as it is shown, with no wait for
            // input.
            onDialogueLineFinished();
        }

        public void SetContent(string newText)
        {
            text.gameObject.SetActive(true);
            text.SetText(newText);
            text.ForceMeshUpdate();
            cachedMeshInfo = text.textInfo.CopyMeshInfoVertexData();
            textBox.sizeDelta =
                new Vector2(Mathf.Clamp(text.bounds.size.x + padding * 2, minWidth, Mathf.Infinity), text.bounds.size.y + padding * 2 + (nameText ? nameSpace : 0));
            textBox.ForceUpdateRectTransforms();
            Reposition();
        }

        /// <summary>
        /// Null until PositionName finishes; once set, layout reserves nameSpace and shifts the
        /// text down.
        /// </summary>
        public Transform nameText;

        public IEnumerator PositionName(Transform nameText)
        {
            // The goal point is 10 units below the box's top edge and 15 units beyond its left
            // edge, in canvas units.
            var pos = textBox.anchoredPosition + Vector2.up * (textBox.sizeDelta.y / 2 - 10) 
                                               + Vector2.left * (textBox.sizeDelta.x /2 + 15);
            Vector3 worldPos = Camera.main.ScreenToWorldPoint((Vector3)AnchoredPosToScreenSpace(pos) + Vector3.forward * Camera.main.nearClipPlane);
            // The point is projected at the near clip plane, pushed 10 units further along the
            // view ray, and offset right and down by the label's size.
            worldPos += (worldPos - Camera.main.transform.position).normalized * 10 + Vector3.right * nameText.GetComponent<TextMeshPro>().bounds.size.x + Vector3.down * nameText.GetComponent<TextMeshPro>().bounds.size.y;
            Vector3 startPos = nameText.position;
            float timer = 0;
            while (timer <= 1)
            {
                // Time advances four times faster, so the glide lasts about a quarter second.
                timer += Time.deltaTime * 4;
                nameText.position = Vector3.Lerp(startPos, worldPos, timer);
                yield return null;
            }

            // nameText is assigned only after the glide. From then on Reposition shifts the text,
            // while box height changes only on the next RunLine or SetContent.
            this.nameText = nameText;
            
            nameText.position = worldPos;
            nameText.GetComponent<TextMeshPro>().sortingOrder = 10;

            // The UI name overlay matches the box's size and position, and Reposition keeps it
            // aligned afterwards.
            speechNameText = Instantiate(speechNameTextPref);
            speechNameText.SetParent(transform, false);
            speechNameText.sizeDelta = textBox.sizeDelta;
            speechNameText.anchoredPosition = textBox.anchoredPosition;
            speechNameText.GetComponent<TextMeshProUGUI>()
                .SetText(nameText.GetComponent<NameText>().chara.charaName);
        }
    }
}
