/*
 * A single selectable piece for one character slot, stored as an asset. It holds a skinned or
 * unskinned mesh, its material variants, hair cutoff settings, and the other options it requires
 * or excludes. The creator screen reads showInCreator to hide an option from the row and symbolic
 * to avoid applying it directly.
 */
using UnityEngine;

namespace CharacterCreator
{
    [CreateAssetMenu(fileName = "CharacterMeshOption", menuName = "CharacterCreator/Character Mesh Option")]
    public class CharacterMeshOption : ScriptableObject
    {
        public CharacterMeshOptionType optionType;
        public SkinnedMeshRenderer mesh;
        public MeshRenderer unskinnedMesh;
        public CharaBoneOption unskinnedBoneOption;
        public bool castShadows = true;
        public bool cutHair;
        public Vector3 cutoffPoint, cutoffNormal;
        public bool skin;
        public MaterialOption[] materialOptions;
        public CharacterMeshOption[] requiredOtherMeshes;
        public CharacterMeshOption[] disallowedOtherMeshes;
        public Material secondMaterial;
        public Sprite Icon;
        public bool showInCreator = true;
        /// <summary>
        /// When this is the only option in its category, the creator does not apply it. It lists
        /// the materials of the mesh already worn in that slot instead.
        /// </summary>
        public bool symbolic;
        public CharacterMeshOption hatDefault;
    }
    [System.Serializable]
    public class MaterialOption
    {
        public Sprite icon;
        public Material material;
    }
}
