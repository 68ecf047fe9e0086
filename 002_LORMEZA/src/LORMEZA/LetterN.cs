/*
 * Moves an N letter to a pose beside the character. If the space above it is clear, it enables its
 * colliders for stayTime seconds as a spring pad; otherwise it flashes red. In either case its
 * colliders are then switched off, and it travels back to its slot in the name text before being
 * returned. While active, its trigger handler bounces projectiles and impactable bodies along the
 * letter's right axis, picking the direction by which side of the letter the contact is on.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LetterN : Letter
    {
        public float lerpToTime = 0.5f;
        public float stayTime = 5f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public Animator anim;
        public UnityEvent onTopHit;
        public UnityEvent onBottomHit;
        public Renderer[] rends;
        public Material redMat;
        public Collider[] cols;

        public float impact = 10f;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // Colliders stay off during travel, so the letter bounces nothing on the way and does
            // not hit itself in the clearance check.
            foreach (Collider col in cols)
            {
                col.enabled = false;
            }

            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            // The target is fixed when the action starts, so the pad stays where the character
            // was, not where it moves to.
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale * 0.45f;
            Quaternion startRot = transform.rotation;

            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);


            while (time < lerpToTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
            }

            // Casts a sphere of radius 0.5 upward, with no distance limit, from one unit above the
            // letter. Any hit other than this object means the spot is blocked.
            if(Physics.SphereCastAll(transform.position + Vector3.up, 0.5f, Vector3.up).Where(x => x.collider.gameObject != gameObject).ToArray().Length == 0)
            {
                foreach (Collider col in cols)
                {
                    col.enabled = true;
                }
                time = 0;
                while (time < stayTime)
                {
                    // The stay is timed in frame steps, unlike the fixed-step outward lerp.
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                }
            }
            else
            {
                StartCoroutine(FlashRed());
            }
            foreach (Collider col in cols)
            {
                col.enabled = false;
            }
            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                Vector3 adjustedStart = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, adjustedStart, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }
        private void OnTriggerEnter(Collider other)
        {
            StraightProjectile proj = other.GetComponent<StraightProjectile>();
            if (proj && proj.useTrigger)
            {
                if (anim != null)
                {
                    anim.SetTrigger("Spring");
                    // A contact with negative local x counts as the bottom side and is sent along
                    // -right. A contact on the other side goes along +right.
                    if (transform.InverseTransformPoint(other.transform.position).x < 0)
                    {
                        onBottomHit.Invoke();
                        proj.Reflect(-transform.right);
                    }
                    else
                    {
                        onTopHit.Invoke();
                        proj.Reflect(transform.right);
                    }
                }
            }
            else if(!other.isTrigger)
            {
                // A solid collider is pushed if something in its parent chain is IImpactable. For
                // a Chara, its movement vector is also mirrored about the push axis.
                IImpactable impactable = other.GetComponentInParent<IImpactable>();
                if(impactable != null)
                {
                    // Both the projectile and impact responses need anim; without it, a contact
                    // does nothing.
                    if (anim != null)
                    {
                        anim.SetTrigger("Spring");
                        if (transform.InverseTransformPoint(other.transform.position).x < 0)
                        {
                            onBottomHit.Invoke();
                            impactable.AddImpact(-transform.right, impact, false);
                            if(impactable is Chara)
                            {
                                Chara c = (Chara)impactable;
                                // Vector3.Reflect mirrors movement about the plane whose normal is
                                // -right, so the component along the right axis is reversed.
                                c.movement = Vector3.Reflect(c.movement, -transform.right);
                            }
                        }
                        else
                        {
                            onTopHit.Invoke();
                            impactable.AddImpact(transform.right, impact, false);
                            if (impactable is Chara)
                            {
                                Chara c = (Chara)impactable;
                                c.movement = Vector3.Reflect(c.movement, transform.right);
                            }
                        }
                    }

                }
            }
        }

        IEnumerator FlashRed()
        {
            // The first renderer's material is saved, and after 0.1 seconds every renderer is set
            // back to that material.
            Material oldMat = rends[0].material;
            foreach(Renderer rend in rends)
            {
                rend.material = redMat;
            }
            yield return new WaitForSeconds(0.1f);
            foreach (Renderer rend in rends)
            {
                rend.material = oldMat;
            }
        }
    }
}
