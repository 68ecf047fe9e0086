/*
 * Moves the letter from its name-text slot to a hold pose, then tests the clone spawn spot beside
 * the character. If the spot is clear, the character is blocked while a glow effect grows, a clone
 * is spawned whose name has this letter blanked, the effect shrinks, both are unblocked, and the
 * clone is destroyed after cloneActiveTime. If the spot is taken, the letter flashes red instead.
 * It then lerps back and returns to slot pos. Whenever the NameText is destroyed mid-action, the
 * letter and any clone are destroyed rather than returned.
 */
using DG.Tweening;
using LORMEZA;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace LORMEZA
{
    public class LetterB : Letter
    {
        public Transform effect;
        public float lerpToTime = 0.5f;

        public float cloneAnimTime = 0.5f;
        public float cloneActiveTime = 5f;
        public Vector3 cloneSpawnOffset = new Vector3(1, 0, 0);

        public float maxEffectScale = 1;
        public float maxEffectHeight = -0.075f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public Material cloneMaterial;

        public Chara clone;

        public Renderer rend;
        public Material redMat;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            var time = 0f;

            var startPos = transform.position;
            var localStartPos = nameText.transform.InverseTransformPoint(startPos);
            var endPos = nameText.chara.transform.TransformPoint(lerpPos);
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                // nameText may be destroyed while the coroutine waits; Unity's null check then
                // ends the action and removes the letter.
                if (nameText == null) { Destroy(gameObject); yield break; }
                time += Time.deltaTime;
                endPos = nameText.chara.transform.TransformPoint(lerpPos);
                endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            if (nameText == null) { Destroy(gameObject); yield break; }


            // A sphere of radius 0.8, at cloneSpawnOffset raised one unit in the character's
            // space, with zero cast distance, acts as an overlap test; hits on the character or
            // this letter are ignored, and any other hit means the spot is taken.
            if (Physics.SphereCastAll(nameText.chara.transform.TransformPoint(cloneSpawnOffset + Vector3.up), 0.8f, Vector3.up, 0).Where(x => x.collider.gameObject != nameText.chara.gameObject && x.collider.gameObject != this.gameObject).ToArray().Length == 0)
            {
                // The matching SetBlock false call comes after the second effect animation.
                nameText.chara.SetBlock(this, true);
                time = 0;
                var effectStartPos = effect.localPosition;
                var effectStartScale = effect.localScale;
                // The effect moves to a local forward offset of maxEffectHeight and gains
                // maxEffectScale on its y scale, then plays back in reverse after the clone
                // spawns.
                var effectEndPos = Vector3.forward * maxEffectHeight;
                var effectEndScale = effect.localScale + Vector3.up * maxEffectScale;

                while (time < cloneAnimTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    effect.localPosition = Vector3.Lerp(effectStartPos, effectEndPos, time / cloneAnimTime);
                    effect.localScale = Vector3.Lerp(effectStartScale, effectEndScale, time / cloneAnimTime);

                }

                if (nameText == null) { Destroy(gameObject); yield break; }

                MakeClone(nameText.chara, pos);
                
                time = 0;
                while (time < cloneAnimTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    effect.localPosition = Vector3.Lerp(effectEndPos, effectStartPos, time / cloneAnimTime);
                    effect.localScale = Vector3.Lerp(effectEndScale, effectStartScale, time / cloneAnimTime);

                }

                // If the name text vanished during the second animation, the new clone is
                // destroyed along with the letter.
                if (nameText == null) { Destroy(clone.gameObject); Destroy(gameObject); yield break; }

                nameText.chara.SetBlock(this, false);
                clone.SetBlock(this, false);
                // The letter stays at the hold pose while the clone lives and returns only after
                // it is destroyed.
                yield return new WaitForSeconds(cloneActiveTime);
                Destroy(clone.gameObject);
            }
            else
            {
                // A taken spot spawns no clone: the letter flashes and goes straight to the return
                // trip.
                StartCoroutine(FlashRed());
            }

            time = 0;
            // The return stops early if the name text disappears, and the final check then
            // destroys the letter.
            while (time < lerpToTime && nameText != null)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                var realStartPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, realStartPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }

            if(nameText != null && nameText.chara != null) { nameText.chara.ReturnLetter(this, pos); } else { Destroy(gameObject); }
        }

        private void FixedUpdate()
        {
            
        }

        /// <summary>
        /// Spawns the player or NPC prefab at cloneSpawnOffset beside sourceChara with its
        /// rotation, builds its appearance, renames it and overrides all its materials with
        /// cloneMaterial.
        /// </summary>
        private void MakeClone(Chara sourceChara, int pos)
        {
            if (sourceChara.player)
            {
                clone = Instantiate(GameManager.instance.sharedData.playerCharacter, sourceChara.transform.TransformPoint(cloneSpawnOffset), sourceChara.transform.rotation).GetComponent<Chara>();
                clone.player = true;
                // Player clones use the chosen character options when set, else the defaultPlayer
                // entry in shared data.
                if (GameManager.chosenCharacterOptions != null)
                {
                    clone.createdChara.Generate(GameManager.chosenCharacterOptions, LightLayerEnum.LightLayerDefault);
                }
                else
                {
                    clone.createdChara.Generate(GameManager.instance.sharedData.characters["defaultPlayer"].chosenOptions, LightLayerEnum.LightLayerDefault);
                }
            }
            else
            {
                clone = Instantiate(GameManager.instance.sharedData.npcCharacter, sourceChara.transform.TransformPoint(cloneSpawnOffset), sourceChara.transform.rotation).GetComponent<Chara>();
                clone.player = false;
                // NPC clones copy the source profile's chosen options.
                clone.createdChara.Generate(sourceChara.profile.chosenOptions, LightLayerEnum.LightLayerDefault);
            }

            var charStr = sourceChara.charaName.ToCharArray();
            // pos must be a valid index into charaName; for the name "ABC" and pos 1 the clone is
            // named "A C".
            charStr[pos] = ' ';

            clone.SetName(new string(charStr), new string(charStr), true);
            clone.clone = true;
            // The clone stays blocked until DoActionAsync releases it after the second effect
            // animation.
            clone.SetBlock(this, true);

            foreach (var cloneRenderer in clone.createdChara.renderers)
            {
                // Each material slot on every clone renderer gets cloneMaterial, keeping the slot
                // count.
                var mats = new Material[cloneRenderer.materials.Length];
                for (int i = 0; i < mats.Length; i++)
                {
                    mats[i] = cloneMaterial;
                }
                cloneRenderer.materials = mats;
            }
        }

        /// <summary>
        /// Swaps the renderer material to redMat for 0.1 s, then restores the material read at the
        /// start.
        /// </summary>
        IEnumerator FlashRed()
        {
            var oldMat = rend.material;

            rend.material = redMat;

            yield return new WaitForSeconds(0.1f);

            rend.material = oldMat;
        }
    }
}
