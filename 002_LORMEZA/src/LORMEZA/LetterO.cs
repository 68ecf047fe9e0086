/*
 * Deploys an O letter as a shield above the character for blockTime seconds, or stacks it on top
 * of an O shield that is already deployed there. After moving into place, it sphere-casts upward
 * for obstacles. A clear space starts the shield at once. A deployed O leads it up the chain of
 * letterAbove links to the top letter. Anything else makes it flash red. While shielding, a
 * physics body chases its target each fixed step, and its trigger moves away projectiles not fired
 * by its owner.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace LORMEZA
{
    public class LetterO : Letter
    {
        public float lerpToTime = 0.2f;
        public float blockTime = 3;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public Renderer rend;
        public Material redMat;
        public GameObject colliders;
        public Rigidbody rb;
        [NonSerialized] public bool deployed;
        private float spaceBetweenDupes = 1;
        private LetterO letterBelow;
        [NonSerialized] private LetterO letterAbove;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            float time = 0;
            // Cleared so that a stack link from a previous run does not decide where this one
            // shields.
            letterBelow = null;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale * 0.45f;
            Quaternion startRot = transform.rotation;

            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);


            while (time < lerpToTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, nameText.chara.transform.TransformPoint(lerpPos), time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            // Casts a sphere of radius 0.8 upward from one unit above the character, ignoring the
            // character itself and layer 6.
            RaycastHit[] hits = Physics.SphereCastAll(nameText.chara.transform.position + Vector3.up, 0.8f, Vector3.up).Where(x => x.collider.gameObject != nameText.chara.gameObject && x.collider.gameObject.layer != 6).ToArray();
            if (hits.Length == 0)
            {
                yield return DoShieldTime(nameText);
            }
            else
            {
                // Only the first hit is examined. If it is a deployed O, the loop follows
                // letterAbove links to the topmost letter of the stack.
                letterBelow = hits[0].collider.gameObject.GetComponentInParent<LetterO>();
                if (letterBelow != null && letterBelow.deployed)
                {
                    while(letterBelow.letterAbove != null)
                    {
                        letterBelow = letterBelow.letterAbove;
                    }
                    // Checks for room one spacing above the top letter before claiming that slot.
                    hits = Physics.SphereCastAll(letterBelow.transform.position + Vector3.up * spaceBetweenDupes, 0.8f, Vector3.up).Where(x => x.collider.gameObject != nameText.chara.gameObject && x.collider.gameObject.layer != 6).ToArray();
                    if (hits.Length != 0)
                    {
                        StartCoroutine(FlashRed());
                    }
                    else
                    {
                        // The link runs both ways: the top letter's letterAbove becomes this
                        // letter, and this letter's letterBelow already holds that top letter.
                        letterBelow.letterAbove = this;
                        yield return DoShieldTime(nameText);
                    }
                }
                else
                {
                    StartCoroutine(FlashRed());
                }

            }
            // Colliders are turned off for the return trip whether or not the shield was deployed.
            colliders.SetActive(false);
            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                Vector3 adjustedStart = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(nameText.chara.transform.TransformPoint(lerpPos), adjustedStart, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }

        public void OnTriggerEnter(Collider other)
        {
            StraightProjectile proj = other.GetComponent<StraightProjectile>();
            if (proj)
            {
                // Projectiles are moved far away unless their source is the owner's GameObject, so
                // the owner's own shots pass through.
                if(proj.source == null || proj.source != owner?.gameObject) 
                {
                    proj.transform.position = new Vector3(-10000, 10000, -10000);
                }
            }
        }

        IEnumerator FlashRed()
        {
            Material oldMat = rend.material;
            rend.material = redMat;
            yield return new WaitForSeconds(0.1f);
            rend.material = oldMat;
        }

        IEnumerator DoShieldTime(NameText nameText)
        {
            deployed = true;
            float time = 0;
            if(letterBelow != null)
            {
                // A stacked letter snaps to one spacing above the letter below it before physics
                // starts.
                transform.position = letterBelow.transform.position + spaceBetweenDupes * Vector3.up;
            }
            colliders.SetActive(true);
            rb.isKinematic = false;
            while (time < blockTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                Vector3 vel;
                if (letterBelow != null)
                {
                    // This is the velocity that would close the gap to the target in one fixed
                    // step. A target 0.1 units away with a 0.02 s step gives 5 units/s.
                    vel = (letterBelow.transform.position + spaceBetweenDupes * Vector3.up - rb.position) / Time.fixedDeltaTime;
                }
                else
                {
                    vel = (nameText.chara.transform.TransformPoint(lerpPos) - rb.position) / Time.fixedDeltaTime;
                }
                // A VelocityChange by the difference sets the body's velocity to vel, regardless
                // of its mass.
                rb.AddForce(vel - rb.linearVelocity,ForceMode.VelocityChange);
            }
            // Unlinks the letters above and below only if they still point to this one. The letter
            // above then falls back to tracking the character.
            if(letterAbove != null && letterAbove.letterBelow == this)
            {
                letterAbove.letterBelow = null;
            }
            if(letterBelow != null && letterBelow.letterAbove == this)
            {
                letterBelow.letterAbove = null;
            }
            // Clears this letter's own upward link and marks it as undeployed, so later O letters
            // no longer stack on it.
            letterAbove = null;
            deployed = false;
        }
    }
}
