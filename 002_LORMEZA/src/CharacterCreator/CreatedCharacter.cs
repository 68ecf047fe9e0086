/*
 * Builds a character from mesh options. Each chosen option spawns skinned parts bound to the rig
 * by bone name, and unskinned parts parented to reference bones. Each option also spawns the parts
 * it requires, recursively, as a tree of ChosenOption nodes. CreatedCharacter keeps one tree root
 * per option type in chosenOptions, a list of every spawned renderer, the current skin material
 * and the part that cuts hair. Choosing an option first strips excluded parts out of every tree,
 * then replaces that type's old root. Generate wipes all renderers and replays a saved selection,
 * GetChosenOptions produces that selection, and FixHairCutoff respawns the hair and sets a
 * clipping plane on its material.
 */
using System;
using System.Linq;
using UnityEngine;
using CharacterCreator;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;


namespace CharacterCreator
{
    /// <summary>
    /// Sits on the character root. options supplies the per-type option arrays and the skin
    /// materials; rootBone and referenceBones must be set before any option is chosen, since
    /// spawning binds to them.
    /// </summary>
    public class CreatedCharacter : MonoBehaviour
    {
        [Serializable]
        public class SerializedCharaOption
        {
            public CharacterMeshOptionType optionType;
            public int meshIndex;
            public int matIndex;
        }

        /// <summary>
        /// One spawned option: its skinned and unskinned renderer instances, its chosen mesh and
        /// material indices, and child nodes for the parts the option requires.
        /// </summary>
        public class ChosenOption
        {
            public CharacterMeshOption meshOption;
            SkinnedMeshRenderer meshObject;
            [NonSerialized]
            public MeshRenderer unskinnedMeshObject;
            /// <summary>
            /// Stays -1 until ChooseMat runs on a non-skin option that has a renderer; ChooseOption
            /// and GetChosenOptions read it back.
            /// </summary>
            public int chosenMat = -1;
            /// <summary>
            /// Position of the option in its type's array in options; stays -1 when the type has no
            /// array there, and Array.IndexOf also gives -1 when the option isn't in it.
            /// </summary>
            public int chosenMesh = -1;
            /// <summary>
            /// Children spawned for meshOption.requiredOtherMeshes or restored by RebuildMissing;
            /// Remove tears them down with this node.
            /// </summary>
            List<ChosenOption> dependentObjects;

            /// <summary>
            /// Spawns renderers at once, adding each to chara.renderers, so every construction
            /// needs a matching Remove to destroy them and drop them from that list.
            /// </summary>
            public ChosenOption(CreatedCharacter chara, CharacterMeshOption option)
            {
                if (chara.options.options.ContainsKey(option.optionType))
                    chosenMesh = Array.IndexOf(chara.options.options[option.optionType], option);
                meshOption = option;

                // REGULAR MESH
                if (option.mesh != null) {
                    // The skinned instance is parented to the character root, and MapBones then
                    // rebinds its bones to the same-named transforms under rootBone.
                    meshObject = GameObject.Instantiate(option.mesh, chara.transform);
                    meshObject.renderingLayerMask = (uint)chara.layerMask;
                    chara.renderers.Add(meshObject);
                    meshObject.shadowCastingMode = option.castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;

                    meshObject.updateWhenOffscreen = true;
                    chara.MapBones(meshObject);
                    // Only material slot 1 is replaced. Renderer.materials hands back an array, so
                    // the edited array is written back whole.
                    if (option.secondMaterial != null && meshObject.materials.Length > 1)
                    {
                        Material[] mats = meshObject.materials;
                        mats[1] = option.secondMaterial;
                        meshObject.materials = mats;
                    }

                    // Whichever Eyes mesh is spawned last becomes eyeRenderer.
                    if (option.optionType == CharacterMeshOptionType.Eyes)
                        chara.eyeRenderer = meshObject;
                }
                else
                    meshObject = null;
                
                // UNSKINNED MESH
                if (option.unskinnedMesh != null)
                {
                    // The enum value of unskinnedBoneOption is used directly as the index into
                    // referenceBones.
                    Transform bone = chara.referenceBones[(int)option.unskinnedBoneOption];
                    MeshRenderer mr;
                    // While a hair cutter with an unskinned part is active, an option that has a
                    // hatDefault spawns the hatDefault's unskinned mesh instead of its own.
                    if (option.hatDefault != null && chara.hairCutter != null && chara.hairCutter.unskinnedMeshObject != null) {
                        mr = option.hatDefault.unskinnedMesh;
                    }
                    else
                    {
                        mr = option.unskinnedMesh;
                    }

                    unskinnedMeshObject = GameObject.Instantiate(mr, bone);
                    unskinnedMeshObject.renderingLayerMask = (uint)chara.layerMask;
                    chara.renderers.Add(unskinnedMeshObject);
                    unskinnedMeshObject.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                    // pretend to be at the origin for now
                    unskinnedMeshObject.transform.position = chara.transform.position;
                    // The offset comes from the avatar's rest skeleton, not from the bone's
                    // current animated pose, so placement doesn't depend on the pose at spawn
                    // time.
                    Vector3 defaultPos = GetDefaultPosOfBone(chara, bone);
                    // move back so we're at the origin in the coords of the bone
                    unskinnedMeshObject.transform.localPosition = -defaultPos;
                    // A hair-cutting part registers itself as the cutter, replacing any earlier
                    // one, and respawns the hair so the hair's clip plane follows this part.
                    if (option.cutHair)
                    {
                        chara.hairCutter = this;
                        chara.FixHairCutoff();
                    }
                }
                else
                    unskinnedMeshObject = null;
                
                // Each required child takes the material index of the existing root of its type if
                // the required option has more materials than that index, otherwise 0. Example:
                // the root has chosenMat 2; a child with 3 materials gets 2, and one with 2
                // materials gets 0.
                dependentObjects = new List<ChosenOption>();
                for (int i = 0; i < option.requiredOtherMeshes.Length; i++) {
                    CharacterMeshOptionType type = option.requiredOtherMeshes[i].optionType;

                    int choseMat = 0;
                    if (chara.chosenOptions.ContainsKey(type) && chara.chosenOptions[type] != null && option.requiredOtherMeshes[i].materialOptions.Length > chara.chosenOptions[type].chosenMat)
                        choseMat = chara.chosenOptions[type].chosenMat;

                    ChosenOption chosenOption = new ChosenOption(chara, option.requiredOtherMeshes[i]);
                    dependentObjects.Add(chosenOption);
                    // The hat flag is computed the same way as in the constructor's mesh pick, so
                    // the child's material list matches the mesh it spawned.
                    if (chosenOption.meshOption.materialOptions.Length > 0)
                        chosenOption.ChooseMat(choseMat, chosenOption.meshOption.hatDefault != null && chara.hairCutter != null && chara.hairCutter.unskinnedMeshObject != null);
                }
            }

            /// <summary>
            /// Tears down this node, its subtree, and its renderers. It also clears the character's
            /// hair cutter if this node held it.
            /// </summary>
            public void Remove(CreatedCharacter chara, CharacterMeshOption replacement = null)
            {
                // Parts this option had pushed out are rebuilt before its own objects go, so
                // removal undoes the exclusion, except for parts its replacement excludes too.
                foreach (CharacterMeshOption disallowedOption in meshOption.disallowedOtherMeshes)
                    if (replacement == null || !replacement.disallowedOtherMeshes.Contains(disallowedOption))
                        chara.ReturnMissing(disallowedOption);
                // Children get the same replacement, so exclusions that the replacement shares
                // stay in force for their parts too.
                for (int i = 0; i < dependentObjects.Count; i++)
                    dependentObjects[i].Remove(chara, replacement);
                if (meshObject != null) {
                    chara.renderers.Remove(meshObject);
                    GameObject.Destroy(meshObject.gameObject);
                }
                if (unskinnedMeshObject != null) {
                    chara.renderers.Remove(unskinnedMeshObject);
                    GameObject.Destroy(unskinnedMeshObject.gameObject);

                    // Clearing the cutter and respawning the hair resets the hair's plane to the
                    // uncut values.
                    if (chara.hairCutter == this)
                    {
                        chara.hairCutter = null;
                        chara.FixHairCutoff();
                    }
                }
            }

            /// <summary>
            /// Depth-first removal of every node whose meshOption is option. Returns true only when
            /// this node matched, which tells the caller to drop its own reference. Matching
            /// children are unlinked here, and i-- stops RemoveAt from skipping the next child.
            /// </summary>
            public bool RemoveOptionFromTree(CreatedCharacter chara, CharacterMeshOption option)
            {
                if (option == meshOption)
                {
                    Remove(chara);
                    return true;
                }

                for (int i = 0; i < dependentObjects.Count; i++)
                {
                    if (dependentObjects[i].RemoveOptionFromTree(chara, option))
                    {
                        dependentObjects.RemoveAt(i);
                        i--;
                    }
                }
                return false;
            }

            /// <summary>
            /// Skin options ignore this call; their material comes from ApplySkin. chosenMat is set
            /// only if a renderer exists, and matIndex must be within the list used. The unskinned
            /// part reads hatDefault's list when useHatDefault is set, to match the mesh the
            /// constructor swapped in.
            /// </summary>
            public void ChooseMat(int matIndex, bool useHatDefault)
            {
                if (!meshOption.skin)
                {
                    if (meshObject != null)
                    {
                        chosenMat = matIndex;
                        meshObject.material = meshOption.materialOptions[matIndex].material;
                    }
                    if (unskinnedMeshObject != null)
                    {
                        chosenMat = matIndex;
                        MaterialOption[] mats = useHatDefault ? meshOption.hatDefault.materialOptions : meshOption.materialOptions;
                        unskinnedMeshObject.material = mats[matIndex].material;
                    }
                }
            }

            /// <summary>
            /// Recurses through the whole subtree, so required parts marked as skin also receive
            /// the new skin.
            /// </summary>
            public void ApplySkin(Material newSkin)
            {
                if (meshOption.skin) {
                    if (meshObject != null)
                        meshObject.material = newSkin;
                    if (unskinnedMeshObject != null)
                        unskinnedMeshObject.material = newSkin;
                }
                foreach (var dependent in dependentObjects)
                    dependent.ApplySkin(newSkin);
            }

            /// <summary>
            /// Walks from bone up to the character root, folding in each ancestor found by name in
            /// the avatar's human skeleton: the sum is rotated by that bone's rest rotation, then
            /// its rest position is added. Example: child rest (0,0.2,0) under parent rest (0,1,0)
            /// with identity rotation gives (0,1.2,0). Ancestors missing from the skeleton add
            /// nothing; bone must lie under chara.transform.
            /// </summary>
            Vector3 GetDefaultPosOfBone(CreatedCharacter chara, Transform bone)
            {
                Vector3 totalPos = Vector3.zero;
                // if we're in the child of the root object (i.e. the transform that the creator is on)
                while (bone != chara.transform)
                {
                    // if this bone is included in the humanoid skeleton get its default pos (it probably isn't which is really sad)
                    if (chara.animator.avatar.humanDescription.skeleton.Any(x => x.name == bone.name))
                    {
                        SkeletonBone skelBone = chara.animator.avatar.humanDescription.skeleton.First(x => x.name == bone.name);
                        totalPos = skelBone.rotation * totalPos;
                        totalPos += skelBone.position;
                    }
                    bone = bone.parent;
                }
                return totalPos;
            }

            /// <summary>
            /// Pre-order search returning the first match. Symbolic options never match, so any
            /// result is a real spawned part.
            /// </summary>
            public ChosenOption FindOptionByTypeInTree(CharacterMeshOptionType type)
            {
                if (!meshOption.symbolic && meshOption.optionType == type)
                    return this;
                foreach (var dependent in dependentObjects)
                {
                    var found = dependent.FindOptionByTypeInTree(type);
                    if (found != null)
                        return found;
                }
                return null;
            }

            /// <summary>
            /// Respawns option under each node that requires it but has no child for it, then
            /// recurses into every child, including one just added. Material choice follows the
            /// same rule as the constructor.
            /// </summary>
            public void RebuildMissing(CreatedCharacter chara, CharacterMeshOption option)
            {
                if (meshOption.requiredOtherMeshes.Contains(option) && dependentObjects.Where(x => x.meshOption == option).Count() == 0)
                {
                    bool useHatReplacement = option.hatDefault != null && chara.hairCutter != null && chara.hairCutter.unskinnedMeshObject != null;
                    ChosenOption restoredDepOption = new ChosenOption(chara, option);
                    CharacterMeshOptionType optionType = option.optionType;
                    int choseMat = 0;
                    if (chara.chosenOptions.ContainsKey(optionType) && chara.chosenOptions[optionType] != null && option.materialOptions.Length > chara.chosenOptions[optionType].chosenMat)
                        choseMat = chara.chosenOptions[optionType].chosenMat;
                    dependentObjects.Add(restoredDepOption);
                    if (restoredDepOption.meshOption.materialOptions.Length > 0)
                        restoredDepOption.ChooseMat(choseMat, useHatReplacement);
                }

                foreach (var dep in dependentObjects)
                    dep.RebuildMissing(chara, option);
            }
        }

        public CharacterProfile profile;
        public CharacterOptions options;
        public Animator animator;
        /// <summary>
        /// One root per option type. A value is null after an exclusion removed that root, so every
        /// reader checks for null.
        /// </summary>
        GenericDictionary<CharacterMeshOptionType, ChosenOption> chosenOptions;
        public RenderingLayerMask layerMask = RenderingLayerMask.defaultRenderingLayerMask;
        [Header("References")]
        public Transform rootBone;
        /// <summary>
        /// Indexed by the integer value of each option's unskinnedBoneOption.
        /// </summary>
        public Transform[] referenceBones;
        /// <summary>
        /// Holds every renderer spawned by a ChosenOption; Remove and Generate keep the list in
        /// step with the scene.
        /// </summary>
        public List<Renderer> renderers = new List<Renderer>();

        private int skinIndex;
        Material skin;
        /// <summary>
        /// The spawned part whose option cuts hair, or null; FixHairCutoff reads its cutoff point
        /// and normal.
        /// </summary>
        ChosenOption hairCutter;
        [NonSerialized]
        public SkinnedMeshRenderer eyeRenderer;

        /// <summary>
        /// Returns null when an exclusion emptied that type.
        /// </summary>
        public ChosenOption GetChosenOption(CharacterMeshOptionType optionType)
        {
            return chosenOptions[optionType];
        }

        public int GetSkin() { return skinIndex; }

        /// <summary>
        /// Symbolic groups are saved as their first entry with the material of the real part of
        /// that type; other groups save the chosen option and its material. A type with no
        /// spawned part, such as one emptied by exclusion, is not saved.
        /// </summary>
        public SerializeableChosenOptions GetChosenOptions()
        {
            List<SerializeableChosenOption> choseOptions = new List<SerializeableChosenOption>();
            foreach (var optionGroup in options.options) {
                int mat;
                CharacterMeshOption option;
                if (optionGroup.Value[0].symbolic) {
                    if (FindOptionByType(optionGroup.Key) == null)
                        continue;
                    mat = FindOptionByType(optionGroup.Key).chosenMat;
                    option = options.options[optionGroup.Key][0];
                }
                else {
                    if (chosenOptions[optionGroup.Key] == null)
                        continue;
                    mat = chosenOptions[optionGroup.Key].chosenMat;
                    option = chosenOptions[optionGroup.Key].meshOption;
                }
                // For symbolic groups the saved mesh index is always 0, because the group's first
                // entry is the one stored.
                int meshInd = Array.IndexOf(options.options[option.optionType], option);
                choseOptions.Add(new SerializeableChosenOption(meshInd, mat, option.optionType));
            }
            return new SerializeableChosenOptions(choseOptions, skinIndex);
        }

        /// <summary>
        /// Old renderers are destroyed first, with DestroyImmediate outside play mode, where the
        /// deferred Destroy can't be used. Each saved entry is then chosen and given its material,
        /// the skin is applied last, and the mouth material is set again.
        /// </summary>
        public void Generate(SerializeableChosenOptions newOptions, LightLayerEnum lightLayer = LightLayerEnum.LightLayerDefault)
        {
            chosenOptions = new GenericDictionary<CharacterMeshOptionType, ChosenOption>();
            hairCutter = null;

            // remove old renderers
            foreach (SkinnedMeshRenderer smr in GetComponentsInChildren<SkinnedMeshRenderer>()) {
                if (Application.isPlaying)
                    GameObject.Destroy(smr.gameObject);
                else
                    GameObject.DestroyImmediate(smr.gameObject);
            }

            // remove unskinned renderers
            foreach (Transform t in referenceBones) {
                foreach (MeshRenderer mr in t.GetComponentsInChildren<MeshRenderer>()) {
                    if (Application.isPlaying)
                        GameObject.Destroy(mr.gameObject);
                    else
                        GameObject.DestroyImmediate(mr.gameObject);
                }
            }

            renderers.Clear();

            // Entries apply in saved order. A symbolic entry only sets the material of a real part
            // of its type that is already spawned, so it relies on the entries before it.
            foreach (SerializeableChosenOption option in newOptions.meshOptions) {
                CharacterMeshOption realOption = options.options[option.optionType][option.meshIndex];
                if (!realOption.symbolic)
                    ChooseOption(realOption.optionType, realOption);
                ApplyMat(realOption, option.materialIndex);
            }

            ApplySkin(newOptions.skinIndex);

            // Sets the material on the first real mouth part found, with no hat replacement.
            SerializeableChosenOption mouthOption = newOptions.meshOptions.FirstOrDefault(x => x.optionType == CharacterMeshOptionType.Mouth);
            if (mouthOption != null)
                ForceMouthMat(mouthOption.materialIndex);
        }

        /// <summary>
        /// Asks every non-null root to respawn option wherever it is required but missing; Remove
        /// calls this to undo its exclusions.
        /// </summary>
        public void ReturnMissing(CharacterMeshOption option)
        {
            foreach(var chosenOpt in chosenOptions)
            {
                if (chosenOpt.Value != null)
                    chosenOpt.Value.RebuildMissing(this, option);
            }
        }

        /// <summary>
        /// Resets the selection to the first entry of each non-empty, non-symbolic type, then
        /// refreshes the hair clip and applies skin 0.
        /// </summary>
        public void ChooseFirstOption()
        {
            chosenOptions = new GenericDictionary<CharacterMeshOptionType, ChosenOption>();

            foreach (var optionGroup in options.options)
            {
                if (optionGroup.Value.Length > 0 && !optionGroup.Value[0].symbolic)
                    ChooseOption(optionGroup.Key, optionGroup.Value[0]);
            }
            FixHairCutoff();
            ApplySkin(0);
        }

        /// <summary>
        /// Order matters. Excluded parts are stripped from every tree first, and a root that itself
        /// matches is set to null. Next, this type's current root is removed with option as the
        /// replacement, so parts both options exclude stay gone. Only then does the new root spawn.
        /// </summary>
        public void ChooseOption(CharacterMeshOptionType optionType, CharacterMeshOption option)
        {
            int oldMatIndex = -1;

            foreach (CharacterMeshOption disallowedOption in option.disallowedOtherMeshes)
            {
                // Keys are copied to an array because the loop assigns into the dictionary.
                foreach (var key in chosenOptions.Keys.ToArray())
                {
                    if (chosenOptions.ContainsKey(key) && chosenOptions[key] != null && chosenOptions[key].RemoveOptionFromTree(this, disallowedOption))
                        chosenOptions[key] = null;
                }
            }



            if (chosenOptions.ContainsKey(optionType) && chosenOptions[optionType] != null)
            {
                // Carries the material over by identity: if the old root's material object appears
                // in the new option's list, its index there is reused. Example: the old material
                // sits at index 0 of the new list, so oldMatIndex becomes 0. This applies only to
                // non-skin options with more than one material.
                if (!option.skin && option.materialOptions.Length > 1) {
                    Material oldMat = chosenOptions[optionType].chosenMat == -1 ? null : chosenOptions[optionType].meshOption.materialOptions[chosenOptions[optionType].chosenMat].material;

                    if (oldMat != null)
                    {
                        var mats = option.materialOptions.Select((v, i) => (i, v)).Where(x => x.Item2.material == oldMat);
                        if (mats.Count() > 0)
                            oldMatIndex = mats.First().i;
                    }
                }
                chosenOptions[optionType].Remove(this, option);
            }

            ChosenOption newOption = new ChosenOption(this, option);
            // Applies the skin material currently held in the skin field, set by the last
            // ApplySkin(int).
            newOption.ApplySkin(skin);

            if (option.materialOptions.Length > 0)
            {
                bool useHatReplacement = option.hatDefault != null && hairCutter != null && hairCutter.unskinnedMeshObject != null;
                if (oldMatIndex >= 0)
                    newOption.ChooseMat(oldMatIndex, useHatReplacement);
                else
                    newOption.ChooseMat(0, useHatReplacement);
            }

            if (chosenOptions.ContainsKey(optionType))
                chosenOptions[optionType] = newOption;
            else
                chosenOptions.Add(optionType, newOption);

            if (option.optionType == CharacterMeshOptionType.Hair)
                FixHairCutoff();
        }

        /// <summary>
        /// skinIndex must index options.skinMaterialOptions; it is stored so GetChosenOptions can
        /// save it.
        /// </summary>
        public void ApplySkin(int skinIndex)
        {
            this.skinIndex = skinIndex;
            skin = options.skinMaterialOptions[skinIndex].material;
            foreach (var option in chosenOptions)
            {
                if (option.Value != null)
                    option.Value.ApplySkin(skin);
            }
        }

        /// <summary>
        /// A symbolic option resolves to the first real part of its type. A non-symbolic option
        /// resolves to the last root whose meshOption matches; child nodes are not searched.
        /// Nothing happens when no part is found.
        /// </summary>
        public void ApplyMat(CharacterMeshOption option, int matIndex)
        {
            ChosenOption chosenOption = null;

            if (option.symbolic)
                chosenOption = FindOptionByType(option.optionType);
            else
            {
                foreach (var entry in chosenOptions)
                {
                    if (entry.Value != null && entry.Value.meshOption == option)
                        chosenOption = entry.Value;
                }
            }

            if (chosenOption != null) {
                bool useHatReplacement = option.hatDefault != null && hairCutter != null && hairCutter.unskinnedMeshObject != null;
                chosenOption.ChooseMat(matIndex, useHatReplacement);
                if (option.optionType == CharacterMeshOptionType.Hair)
                    FixHairCutoff();
            }
        }

        /// <summary>
        /// Searches the root trees in dictionary order and returns the first match, or null.
        /// </summary>
        public ChosenOption FindOptionByType(CharacterMeshOptionType type)
        {
            foreach (var option in chosenOptions)
            {
                if (option.Value != null) {
                    ChosenOption foundOption = option.Value.FindOptionByTypeInTree(type);
                    if (foundOption != null)
                        return foundOption;
                }
            }
            return null;
        }

        /// <summary>
        /// Each bone slot is replaced by the transform of the same name under rootBone, keeping the
        /// last one found when names repeat. A name with no match leaves that slot null.
        /// </summary>
        void MapBones(SkinnedMeshRenderer renderer)
        {
            Transform[] newBones = new Transform[renderer.bones.Length];
            for (int i = 0; i < renderer.bones.Length; i++) {
                foreach (Transform t in rootBone.GetComponentsInChildren<Transform>()) {
                    if (t.name == renderer.bones[i].name)
                        newBones[i] = t;
                }
            }
            renderer.bones = newBones;
        }

        /// <summary>
        /// Respawns the hair root so its unskinned mesh matches the current cutter (hat version or
        /// not), keeps the material index, then sets the clip plane on the material. Acts only when
        /// the hair root exists and has an unskinned part.
        /// </summary>
        public void FixHairCutoff()
        {
            if (!chosenOptions.ContainsKey(CharacterMeshOptionType.Hair))
                return;

            ChosenOption hairOption = chosenOptions[CharacterMeshOptionType.Hair];
            if (hairOption != null && hairOption.unskinnedMeshObject != null) {
                int oldMat = hairOption.chosenMat;
                // The new hair is built before the old one is removed. Passing the hair's own
                // option as the replacement keeps its exclusions in force.
                ChosenOption realHairOption = new ChosenOption(this, chosenOptions[CharacterMeshOptionType.Hair].meshOption);
                realHairOption.ApplySkin(skin);
                bool useHatReplacement = realHairOption.meshOption.hatDefault != null && hairCutter != null && hairCutter.unskinnedMeshObject != null;
                if (realHairOption.meshOption.materialOptions.Length > 0)
                    realHairOption.ChooseMat(oldMat, useHatReplacement);
                hairOption.Remove(this, hairOption.meshOption);
                chosenOptions[CharacterMeshOptionType.Hair] = realHairOption;
                hairOption = realHairOption;

                if (hairCutter != null && hairCutter.unskinnedMeshObject != null) {
                    // The cutter's cutoff point and normal are authored in its mesh's local space;
                    // they are moved to world space and then into the hair mesh's local space.
                    Vector3 cutPoint = hairOption.unskinnedMeshObject.transform.InverseTransformPoint(hairCutter.unskinnedMeshObject.transform.TransformPoint(hairCutter.meshOption.cutoffPoint));
                    Vector3 cutNormal = hairOption.unskinnedMeshObject.transform.InverseTransformDirection(hairCutter.unskinnedMeshObject.transform.TransformDirection(hairCutter.meshOption.cutoffNormal));
                    hairOption.unskinnedMeshObject.material.SetVector("_PlanePosition", cutPoint);
                    hairOption.unskinnedMeshObject.material.SetVector("_PlaneNormal", cutNormal);
                }
                else {
                    // With no cutter, the plane is set to (0,100,0) with an upward normal.
                    hairOption.unskinnedMeshObject.material.SetVector("_PlanePosition", Vector3.up * 100f);
                    hairOption.unskinnedMeshObject.material.SetVector("_PlaneNormal", Vector3.up);
                }
            }
        }

        public void ForceMouthMat(int mat)
        {
            ChosenOption realOption = FindOptionByType(CharacterMeshOptionType.Mouth);
            if (realOption != null)
                realOption.ChooseMat(mat, false);
        }
    }
}
