/*
 * Gives an enemy hit points, a damage flash and a dissolving death, and picks its behaviours at
 * random from a list of AIState entries. TakeHit starts DoDamage, which swaps in damageMat and
 * removes one hp. It then holds takingDamage for invulnerableTime so other hits are ignored, and
 * restores the materials saved at Start. At zero hp onDeath fires at once, and after the flash
 * Dissolve burns the renderers out before the object is destroyed. NextAction invokes a random
 * state's action, and subclasses such as TopTurret call it again when an action ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class EnemyAI : MonoBehaviour, IDamageable, IHoldable
    {
        public int hp = 3;
        public float invulnerableTime = 0.2f;
        public Renderer[] flashingRenderers;
        public Material damageMat;
        public float deathTime = 1.0f;
        public Material deathMat;
        public UnityEvent onDeath;

        bool takingDamage = false;

        public List<AIState> states = new List<AIState>();

        private AIState currentAction;

        /// <summary>
        /// Materials captured at Start, index-aligned with flashingRenderers; used to undo the
        /// flash and to carry each main texture into the death material.
        /// </summary>
        private Material[] oldMats;

        void Start()
        {
            oldMats = new Material[flashingRenderers.Length];
            for (int i = 0; i < flashingRenderers.Length; i++)
            {
                oldMats[i] = flashingRenderers[i].material;
            }

            NextAction();
        }

        public void TakeHit(Chara damager, DamageType damageType, bool trigger)
        {
            if (takingDamage || trigger)
            {
                // Already dying, or is fallen rock
                return;
            }

            StartCoroutine(DoDamage());
        }

        IEnumerator DoDamage()
        {
            foreach (Renderer rend in flashingRenderers)
            {
                rend.material = damageMat;
            }
            takingDamage = true;
            hp--;

            bool died = false;
            // Equality test: only the hit that brings hp to exactly 0 takes the death path.
            if (hp == 0)
            {
                died = true;
                onDeath.Invoke();
            }

            yield return new WaitForSeconds(invulnerableTime);

            for (int i = 0; i < oldMats.Length; i++)
            {
                flashingRenderers[i].material = oldMats[i];
            }

            if (died)
            {
                yield return Dissolve();
                Destroy(gameObject);
            }

            // Destroy takes effect at the end of the frame, so this line still runs; throughout
            // Dissolve the flag stays true and further hits are ignored.
            takingDamage = false;
        }

        public void NextAction()
        {
            List<AIState> usableStates = states;
            // A non-repeatable current state is left out when another exists, e.g. after A with
            // states A, B, C the pick is B or C; with a single state it repeats anyway.
            if (currentAction != null && usableStates.Count > 1 && !currentAction.repeatable)
            {
                usableStates = states.Where(x => x != currentAction).ToList();
            }

            // Random attack
            int attackInd = Random.Range(0, usableStates.Count);
            AIState currState = usableStates[attackInd];
            // The action runs before currentAction is updated, so a NextAction reached
            // synchronously inside it still sees the previous state.
            currState.action.Invoke();
            currentAction = currState;
        }


        public void Restrict()
        {
            
        }

        public void Unrestrict()
        {
        }

        IEnumerator Dissolve()
        {
            for (int i = 0; i < flashingRenderers.Length; i++)
            {
                Texture oldTexture = oldMats[i].mainTexture;
                flashingRenderers[i].material = deathMat;
                flashingRenderers[i].material.mainTexture = oldTexture;
            }

            // _BurnThreshold falls from 1 toward 0 over deathTime; with deathTime 1, at 0.25 s it
            // is 0.75.
            for (float time = 0.0f; time < deathTime; time += Time.deltaTime)
            {
                float t = time / deathTime;
                foreach (Renderer rend in flashingRenderers)
                {
                    rend.material.SetFloat("_BurnThreshold", 1.0f - t);
                }
                yield return null;
            }
        }

        public bool BlockEffects()
        {
            return false;
        }
    }

    [System.Serializable]
    public class AIState
    {
        public bool repeatable = false;
        public bool interruptable = false;
        public bool useTimer = false;
        public float delay;
        public UnityEvent action;
    }
}
