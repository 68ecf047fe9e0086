/*
 * An asset that maps each category to its selectable mesh options and also lists the skin
 * materials. The creator screen builds its rows from it. Two serializable classes sit alongside it
 * and record a choice as plain integers and a category.
 */
using System.Collections.Generic;
using UnityEngine;
namespace CharacterCreator
{
    [CreateAssetMenu(fileName = "CharacterOptions", menuName = "CharacterCreator/Character Options")]
    public class CharacterOptions : ScriptableObject
    {
        public GenericDictionary<CharacterMeshOptionType, CharacterMeshOption[]> options;
        /// <summary>
        /// The creator screen gives each skin button its index in this array and skips entries
        /// whose showInCreator is false.
        /// </summary>
        public SkinOption[] skinMaterialOptions;
    }

    [System.Serializable]
    public class SkinOption
    {
        public Sprite icon;
        public Material material;
        public bool showInCreator = true;
    }

    [System.Serializable]
    public class SerializeableChosenOptions
    {
        public int skinIndex;
        public List<SerializeableChosenOption> meshOptions;
        /// <summary>
        /// Stores the given list reference as it is and does not copy it.
        /// </summary>
        public SerializeableChosenOptions(List<SerializeableChosenOption> options, int skinIndex)
        {
            meshOptions = options;
            this.skinIndex = skinIndex;
        }
    }

    [System.Serializable]
    public class SerializeableChosenOption
    {
        public int meshIndex, materialIndex;
        public CharacterMeshOptionType optionType;
        public SerializeableChosenOption(int meshIndex, int materialIndex, CharacterMeshOptionType optionType)
        {
            this.meshIndex = meshIndex;
            this.materialIndex = materialIndex;
            this.optionType = optionType;
        }
    }
}
