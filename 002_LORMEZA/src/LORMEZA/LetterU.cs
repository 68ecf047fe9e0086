/*
 * Implements a magnet letter. When no other letter is held, it moves to a pose in front of the
 * character and holds there. Once it arrives, every physics step pulls each rigidbody inside its
 * trigger toward lineStart. It also draws a line to each body and sets that line's audio pitch
 * from the body's distance. Trigger events fill three index-aligned lists that FixedUpdate reads
 * and RemoveLine trims together. On release it clears IK, destroys the lines, empties the lists
 * and slides back to its place in the name text.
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
    using System;
    using UnityEngine.Events;
    using MoreMountains.Feedbacks;
    using UnityEngine.Audio;

	public class LetterU : Letter
    {
        public float lerpToTime = 0.5f;
        public float audioFadeTime = 0.15f;
        public float magnetForce = 10f;
        public float impactableBonusForce = 10f;
        public float maxVolume = 0.5f;
        public float maxDistance = 7;
        public float pitchMin = 0.7f;
        public float pitchMax = 1.3f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public LineRenderer linePrefab;
        public Transform lineStart;
        /// <summary>
        /// objectsInRange, lines and aud are parallel lists: entry i of each belongs to the same
        /// body. Every add and every remove must therefore touch all three at the same index.
        /// </summary>
        List<Rigidbody> objectsInRange = new List<Rigidbody>();
        List<LineRenderer> lines = new List<LineRenderer>();
        List<AudioSource> aud = new List<AudioSource>();
        /// <summary>
        /// Gates the pull in FixedUpdate. It is true only from the end of the approach until
        /// release.
        /// </summary>
        bool magnetActive;
        public AnimationCurve pitchCurve;
        public Transform leftHandGoal;
        public Transform rightHandGoal;
        private void OnDestroy()
        {
            // Lines are instantiated without a parent, so destroying the letter alone would leave
            // them in the scene.
            foreach (var line in lines)
            {
                if (line != null)
                    Destroy(line.gameObject);
            }
        }
        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            if (nameText.chara.heldLetters.Count > 0)
            {
                nameText.chara.ReturnLetter(this, pos);
                yield break;
            }
            else
            {
                nameText.chara.heldLetters.Add(this);
                var charaAnim = nameText.chara.GetComponent<Animator>();
                float time = 0f;
                var startPos = transform.position;
                var localStartPos = nameText.transform.InverseTransformPoint(startPos);
                var endPos = nameText.chara.transform.TransformPoint(lerpPos);
                var startScale = nameText.transform.localScale*0.45f;
                var startRot = transform.rotation;
                var endRot = (nameText.chara.transform.rotation) * Quaternion.Euler(lerpRot);
                charaAnim.SetBool("handsInFront", true);
                bool IKStarted = false;
                // The approach runs for at least lerpToTime even after an early release, then
                // holds until release. Because Lerp clamps past 1, the letter afterwards just
                // tracks the moving target pose.
                while (time < lerpToTime || !released)
                {
                    yield return new WaitForFixedUpdate();
                    time += Time.deltaTime;
                    // The coroutine stops at once if the name text or its character is gone.
                    if (nameText == null || nameText.chara == null)
                        yield break;
                    endPos = nameText.chara.transform.TransformPoint(lerpPos);
                    endRot = (nameText.chara.transform.rotation) * Quaternion.Euler(lerpRot);
                    transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                    transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                    transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
                    if (time >= lerpToTime)
                    {
                        magnetActive = true;
                        if (!IKStarted)
                        {
                            nameText.chara.StartIK(leftHandGoal, rightHandGoal);
                            IKStarted = true;
                        }
                    }
                }
                nameText.chara.heldLetters.Remove(this);
                nameText.chara.ClearIK(true);
                charaAnim.SetBool("handsInFront", false);
                magnetActive = false;
                time = 0;
                // The lines are destroyed and all three lists cleared, so a later use starts
                // without stale entries.
                foreach (var line in lines)
                {
                    if (line != null)
                    {
                        // Each volume fade was registered with its line's GameObject as id, so
                        // killing by that object stops the fade.
                        DOTween.Kill(line.gameObject);
                        Destroy(line.gameObject);
                    }
                }
                objectsInRange.Clear();
                lines.Clear();
                aud.Clear();

                while (time < lerpToTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    var newPos = nameText.transform.TransformPoint(localStartPos);
                    transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                    transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                    transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
                }
                nameText.chara.ReturnLetter(this, pos);
                yield break;
            }
        }

        void FixedUpdate()
        {
            if (magnetActive)
            {
                // Walking backwards means a RemoveLine at index i only shifts entries already
                // visited.
                for (int i = objectsInRange.Count - 1; i >= 0; i--)
                {
                    // Destroyed or deactivated bodies are dropped together with their line and
                    // audio source.
                    if (objectsInRange[i] == null || !objectsInRange[i].gameObject.activeInHierarchy)
                        RemoveLine(objectsInRange[i]);
                    else
                    {
                        var dir = (lineStart.position - objectsInRange[i].transform.position).normalized;

                        var impactable = objectsInRange[i].GetComponent<IImpactable>();
                        if(impactable != null)
                        {
                            // Impactables get an impact scaled by the step time: with the defaults
                            // and a 0.02 s step, (10 + 10) · 0.02 · 2 = 0.8 per step. Other bodies
                            // instead get a velocity change of magnetForce toward lineStart on
                            // every step.
                            impactable.AddImpact(dir, (magnetForce + impactableBonusForce) * Time.deltaTime * 2, false);
                        }
                        else
                        {
                            objectsInRange[i].AddForce(dir * magnetForce, ForceMode.VelocityChange);
                        }
                        lines[i].SetPosition(0, lineStart.position);
                        // The line runs from lineStart to the body's world center of mass. It is
                        // activated only here, so lines created before the magnet turned on stay
                        // hidden until then.
                        lines[i].SetPosition(1, objectsInRange[i].transform.TransformPoint(objectsInRange[i].centerOfMass));
                        lines[i].gameObject.SetActive(true);
                        var dist = Vector3.Distance(lineStart.position, objectsInRange[i].transform.position);
                        // The distance is clamped to 0..1 over maxDistance, shaped by pitchCurve
                        // and mapped from pitchMax down to pitchMin, so nearer bodies sound
                        // higher. At a distance of 3.5 out of 7, with a linear curve, the pitch is
                        // 1.0.
                        var norm = Mathf.InverseLerp(0, maxDistance, dist);
                        var c = pitchCurve.Evaluate(norm);
                        var pitch = Mathf.Lerp(pitchMax, pitchMin, c);
                        aud[i].pitch = pitch;
                    }
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            var rb = other.GetComponentInParent<Rigidbody>();
            var chara = other.GetComponentInParent<Chara>();

            // Each body is tracked once even if several of its colliders enter, and the owner's
            // own character is skipped.
            if (rb && !objectsInRange.Contains(rb))
            {
                if (chara == null || chara != owner)
                {
                    objectsInRange.Add(rb);
                    // The new line starts hidden at the origin with silent audio, which fades up
                    // to maxVolume over audioFadeTime.
                    var newLine = Instantiate(linePrefab, Vector3.zero, Quaternion.identity);
                    newLine.gameObject.SetActive(false);
                    lines.Add(newLine);
                    var asource = newLine.GetComponent<AudioSource>();
                    asource.volume = 0;
                    DOTween.To(() => asource.volume, x => asource.volume = x, maxVolume, audioFadeTime).SetId(newLine.gameObject);
                    aud.Add(asource);
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            // The Contains check matters because RemoveLine assumes the body is present; for an
            // absent body IndexOf gives -1 and RemoveAt would fail.
            var rb = other.GetComponentInParent<Rigidbody>();
            if (rb && objectsInRange.Contains(rb))
            {
                RemoveLine(rb);
            }
        }
        void RemoveLine(Rigidbody rb)
        {
            var idx = objectsInRange.IndexOf(rb);
            objectsInRange.RemoveAt(idx);
            var line = lines[idx];
            aud.RemoveAt(idx);
            lines.RemoveAt(idx);
            // All three lists are trimmed before this check, so they stay aligned even when the
            // line was already destroyed.
            if (line == null)
                return;
            line.enabled = false;
            DOTween.Kill(line.gameObject);
            Destroy(line.gameObject);
        }
    }




}
