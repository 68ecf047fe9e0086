/*
 * Holds the letter before the character as a dowsing rod for objects tagged Dowsable. Trigger
 * enter and exit keep a list of such objects inside the collider. While the letter is held, Update
 * finds the nearest one, shakes the letter faster the closer it is, and sets audLevel from the
 * distance. An async loop started in Start reads audLevel to pick a sound and colour until
 * returning is set. The hold uses the same single-slot heldLetters check and hand IK as the W.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;

namespace LORMEZA
{
    public class LetterY : Letter
    {
        public float lerpToTime = 0.5f;

        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;

        public float dowsingRange = 10f;
        public Vector3 directionOfShake = Vector3.forward;
        public float amplitude = 0.1f;
        public float minFrequency = 15f;
        public float maxFrequency = 80f;

        public Transform leftHandGoal, rightHandGoal;

        public AudioSource aud;
        public AudioClip farAud, medAud, closeAud;
        public float medDist = 5f, closeDist = 1.5f;

        /// <summary>
        /// Each Dowsable object is added on trigger entry and removed on exit. An object that
        /// enters twice is listed twice.
        /// </summary>
        private List<GameObject> dowsedObjectsInRange = new List<GameObject>();

        private bool dowsingActive;
        private SphereCollider col;
        private Chara chara;

        private Material mat;

        /// <summary>
        /// Holds the target frequency for this frame. _frequency is the one that phase was last
        /// computed for, and a mismatch triggers CalcNewFreq.
        /// </summary>
        private float frequency;
        private float _frequency;
        private float phase;

        private int audLevel;

        /// <summary>
        /// Once true, DoEffects ends after its current wait.
        /// </summary>
        private bool returning;

        /// <summary>
        /// Renderer.material gives this object its own material instance, so colour changes affect
        /// only this letter.
        /// </summary>
        async Awaitable Start()
        {
            mat = GetComponent<MeshRenderer>().material;
            await DoEffects();
        }

        async Awaitable DoEffects()
        {
            // Each pass plays the level's clip and sets the colour, then waits 1 s at level 1, 0.8
            // s at 2 and 0.5 s at 3, so beeps come faster as the target nears. Level 0 or any
            // other value stops the sound and turns the material black.
            while ( !returning )
            {
                switch (audLevel)
                {
                    case (1):
                        aud.clip = farAud;
                        aud.Play();
                        mat.color = new Color(0f, 0.25f, 0f);
                        await Awaitable.WaitForSecondsAsync(1f);
                        break;
                    case(2):
                        aud.clip = medAud;
                        aud.Play();
                        mat.color = new Color(0f, 0.5f, 0f);
                        await Awaitable.WaitForSecondsAsync(0.8f);
                        break;
                    case (3):
                        aud.clip = closeAud;
                        aud.Play();
                        mat.color = Color.green;
                        await Awaitable.WaitForSecondsAsync(0.5f);
                        break;
                    case (0):
                    default:
                        aud.Stop();
                        mat.color = Color.black;
                        await Awaitable.WaitForSecondsAsync(0.3f);
                        break;
                }
            }
        }

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            if ( nameText.chara.heldLetters.Count > 0 ) //if someone is already holding
            {
                nameText.chara.ReturnLetter(this, pos);
                yield break;
            }
            
            nameText.chara.heldLetters.Add(this);

            col = GetComponent<SphereCollider>();
            chara = nameText.chara;

            //lerp to position
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale*0.45f;
            Quaternion startRot = transform.rotation;
            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            Animator charaAnim = nameText.chara.GetComponent<Animator>();
            charaAnim.SetBool("handsInFront", true);

            bool IKStarted = false;

            // Rotation and scale ease the whole time, but position only eases until lerpToTime.
            // After that the coroutine stops writing position, and Update places the letter
            // instead.
            while ( time < lerpToTime || !released )
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                endPos = nameText.chara.transform.TransformPoint(lerpPos);
                endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);

                if ( time >= lerpToTime )
                {
                    if ( !IKStarted)
                    {
                        nameText.chara.StartIK(leftHandGoal, rightHandGoal);
                        IKStarted = true;
                    }
                    // This is set on every held step past lerpToTime, and Update moves the letter
                    // only while it is true.
                    dowsingActive = true;
                }
                else
                    transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
            }
            nameText.chara.heldLetters.Remove(this);

            nameText.chara.ClearIK(true);
            charaAnim.SetBool("handsInFront", false);
            dowsingActive = false;
            // Ends the effects loop after its current wait, leaving the last colour on the
            // material.
            returning = true;

            time = 0;
            while ( time < lerpToTime )
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(endPos, nameText.transform.TransformPoint(localStartPos), time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos); 
        }

        private void Update()
        {
            // Reset every frame and raised only when dowsing finds something within dowsingRange,
            // so DoEffects falls back to silence when nothing is near.
            audLevel = 0;

            if ( dowsingActive )
            {
                Vector3 offsetPos = chara.transform.TransformPoint(lerpPos);

                if ( dowsedObjectsInRange.Count > 0 )
                {
                    // The nearest distance is measured from the letter's current, shaken position,
                    // not from the held pose.
                    float closestDist = dowsedObjectsInRange.Select(x => Vector3.Distance(transform.position, x.transform.position)).Min();
                    
                    if ( closestDist <= dowsingRange )
                    {
                        // Distance over the collider's world radius (radius times x scale) maps
                        // maxFrequency at zero to minFrequency at the edge, and Mathf.Lerp clamps
                        // beyond that. Example: with radius 1, scale 1, min 15 and max 80, a
                        // distance of 0.5 gives 47.5.
                        frequency = Mathf.Lerp(maxFrequency, minFrequency, closestDist/(col.radius*transform.localScale.x));

                        if ( frequency != _frequency)
                        {
                            CalcNewFreq();
                        }

                        // The shake is a sine offset of size amplitude along directionOfShake,
                        // measured from the held pose.
                        transform.position = offsetPos + directionOfShake * Mathf.Sin(frequency * Time.time + phase) * amplitude;

                        // With closeDist 1.5 and medDist 5, a distance up to 1.5 gives level 3.
                        // Under 5 gives level 2, and anything else within dowsingRange gives level
                        // 1.
                        if ( closestDist <= closeDist ) { audLevel = 3; }
                        else if ( closestDist < medDist) { audLevel = 2; }
                        else { audLevel = 1; }
                    }
                    else
                        transform.position = offsetPos;
                }
                else
                {
                    transform.position = offsetPos;
                }
            }
        }

        /// <summary>
        /// Shifts phase so the sine's angle at this instant is the same under the new frequency as
        /// under the old, so the shake does not jump. With old angle a and new bare angle b, phase
        /// becomes a minus b, and frequency times time plus phase then equals a modulo 2π.
        /// </summary>
        private void CalcNewFreq()
        {
            float previousWavePos = (Time.time * _frequency + phase) % (2 * Mathf.PI);

            float currentWavePos = (Time.time * frequency) % (2 * Mathf.PI);
            phase = previousWavePos - currentWavePos;

            _frequency = frequency;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Entries are added even while the letter is not dowsing, so the list is already
            // current when dowsing starts.
            if ( other.tag == "Dowsable" )
            {
                dowsedObjectsInRange.Add(other.gameObject);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Only the first matching entry is removed, so an object added twice stays listed once
            // more.
            if ( dowsedObjectsInRange.Contains(other.gameObject) )
            {
                int index = dowsedObjectsInRange.IndexOf(other.gameObject);
                dowsedObjectsInRange.RemoveAt(index);
            }
        }
    }
}
