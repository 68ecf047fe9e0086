/*
 * Drives a letter that, while the action is held, keeps its segment objects moving with the
 * character and draws a scrolling sine-shaped preview line ahead of it. On release the segments
 * leave one after another. Each first homes on the wave start point, then rides the same sine path
 * for totalTime seconds or until CancelEarly is called. Afterwards their colliders go off, their
 * materials burn away, and ReturnLetter hands the letter back. UpdateLinePreview and the flight
 * loop use the same path formula, so the segments follow the route the preview showed.
 */
namespace LORMEZA
{
    using DG.Tweening;
    using Febucci.UI.Core.Parsing;
    using TMPro;
    using UnityEngine;
    using System.Collections.Generic;
    using System.Collections;
    using Febucci.UI;
    using System.Linq;
    using MoreMountains.Feedbacks;

    public class LetterS : Letter
    {
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public MMF_Player feedbacks;
        public GameObject[] segments;
        public float lerpToTime = 0.1f;
        public float startLerpTime = 0.1f;
        public float moveSpeed = 8;
        public float totalTime = 5;
        public float amplitude = 360;
        public float spaceBetweenSegments = 0.2f;
        public float wavelength = 3;
        public float burnAwayTime = 1;
        public int points = 32; // Number of line segments
        public float maxLineDistance = 10;
        public float lineShiftSpeed = 2;
        [Header("Line preview")]
        public LineRenderer lineRenderer;
        /// <summary>
        /// World positions of the segments. While held they are shifted by the character's
        /// movement. From release on they hold the positions from which each segment's approach
        /// distance is measured.
        /// </summary>
        Vector3[] segmentStartPos;
        bool cancelEarly;

        public void CancelEarly(GameObject source)
        {
            // The feedback's particles spawn at the object that caused the cancel, and the flag
            // stops the flight loop at its next check.
            feedbacks.GetFeedbackOfType<MMF_ParticlesInstantiation>().InstantiateParticlesPosition = source.transform;
            feedbacks.PlayFeedbacks();
            cancelEarly = true;
        }

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            float time = 0;
            var forward = nameText.chara.transform.forward;
            var right = nameText.chara.transform.right;
            var waveStartPos = nameText.chara.transform.TransformPoint(lerpPos);
            // At least one segment is needed, because the first segment's scale is the start value
            // for every segment's scale lerp.
            var startScale = segments[0].transform.localScale;
            segmentStartPos = new Vector3[segments.Length];
            var lastPos = nameText.chara.transform.position;
            for (int i = 0; i < segments.Length; i++)
            {
                segmentStartPos[i] = segments[i].transform.position;
            }
            lineRenderer.enabled = true;
            while (!released)
            {
                for (int i = 0; i < segments.Length; i++)
                {
                    // Adding the character's movement since last frame keeps the segments at their
                    // offset from the character without turning them with it.
                    segmentStartPos[i] += nameText.chara.transform.position - lastPos;
                    segments[i].transform.position = segmentStartPos[i];
                }

                UpdateLinePreview(waveStartPos, forward, right);
                lastPos = nameText.chara.transform.position;
                yield return null;
                // The pose is re-read after the yield, so when release ends the loop these hold
                // the last previewed frame and the flight follows the path just shown.
                forward = nameText.chara.transform.forward;
                right = nameText.chara.transform.right;
                waveStartPos = nameText.chara.transform.TransformPoint(lerpPos);
            }
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i].GetComponent<Damager>().source = nameText.chara.gameObject;
                segmentStartPos[i] = segments[i].transform.position;
            }
            while (time < totalTime && !cancelEarly)
            {
                yield return null;
                time += Time.deltaTime;

                for (int i = 0; i < segments.Length; i++)
                {
                    // A lower index starts later, with a delay of (spaceBetweenSegments /
                    // moveSpeed) times (count - i). With the defaults 0.2 / 8 = 0.025 s, so with
                    // four segments segment 3 starts at 0.025 s and segment 0 at 0.1 s.
                    float segmentT = (time - (spaceBetweenSegments / moveSpeed)*(segments.Length - i));
                    var dist = Vector3.Distance(segmentStartPos[i], waveStartPos);
                    // dist / moveSpeed is the time this segment needs to reach the wave start. The
                    // time beyond that, multiplied by moveSpeed, is how far along the wave it is.
                    if (segmentT > dist / moveSpeed)
                    {
                        lineRenderer.enabled = false;
                        float distance = (segmentT - dist / moveSpeed) * moveSpeed;
                        // With wavelength 3, a distance of 3·π/2 ≈ 4.71 gives a sine of 1, so the
                        // segment sits the full amplitude along right.
                        float sinOffset = Mathf.Sin(distance / wavelength) * amplitude;

                        if (segments[i] != null)
                            segments[i].transform.position = waveStartPos + forward * distance + right * sinOffset;
                    }
                    else if (segmentT > 0)
                    {
                        if (segments[i] != null)
                        {
                            // While still approaching, the segment moves at moveSpeed and its
                            // scale goes from startScale to lerpScale in step with the elapsed
                            // share of its approach time.
                            segments[i].transform.position = Vector3.MoveTowards(segments[i].transform.position, waveStartPos, moveSpeed * Time.deltaTime);
                            segments[i].transform.localScale = Vector3.Lerp(startScale, lerpScale, segmentT / (dist / moveSpeed));
                        }
                    }
                }
            }
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i])
                    segments[i].GetComponent<Collider>().enabled = false;
            }
            yield return BurnAway();

            nameText.chara.ReturnLetter(this, pos);
            yield break;
        }
        IEnumerator BurnAway()
        {
            // The LINQ query is deferred, so each frame's foreach re-runs it and skips segments
            // destroyed in the meantime.
            var mats = segments.Where(x => x != null).Select(x => x.GetComponent<Renderer>().material);
            for (float time = 0; time < burnAwayTime; time += Time.deltaTime)
            {
                // The threshold falls linearly from 1.2 at time 0 toward -0.1 at burnAwayTime;
                // halfway through it is 0.55.
                var t = 1.2f - time/burnAwayTime * 1.3f;
                foreach (var mat in mats)
                {
                    mat.SetFloat("_BurnThreshold", t);
                }
                yield return null;
            }
        }
        void UpdateLinePreview(Vector3 startPos, Vector3 forward, Vector3 right)
        {
            lineRenderer.positionCount = points; // Number of points in the line
            lineRenderer.material.mainTextureOffset += lineShiftSpeed * Time.deltaTime * Vector2.right;
            for (int i = 0; i < points; i++)
            {
                // Points are spread evenly from 0 to maxLineDistance, so the defaults give steps
                // of 10/31 ≈ 0.32. At least two points are needed, because one point would divide
                // zero by zero.
                float distance = ((float)i / (points - 1)) * maxLineDistance; // Calculate the distance for each point
                float sinOffset = Mathf.Sin(distance / wavelength) * amplitude; // Calculate the sinusoidal offset
                Vector3 position = startPos + forward * distance + right * sinOffset; // Calculate the position
                lineRenderer.SetPosition(i, position); // Set the position of the point
            }
        }
    }




}
