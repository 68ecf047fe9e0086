/*
 * Drives the character creation screen. On Awake it gives the CreatedCharacter its first options,
 * builds one category button per key of the options dictionary, and opens the skin palette.
 * Picking a category rebuilds the option row and the material row. Picking an option or a material
 * passes the choice to the character and recolours the buttons so only the matching one shows
 * selectedBtnColor. skinMode decides whether a material index goes to the skin or to the current
 * mesh option, and the material last picked for the mouth is applied again after each later option
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using RPG.Dialogue;
using LORMEZA;
namespace CharacterCreator
{
    public class CharacterCreatorUI : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second at full horizontal input: with 50 and an input x of 0.5, the platform
        /// turns 25 degrees each second.
        /// </summary>
        public float rotateSpeed = 50f;
        public CreatedCharacter chara;
        public Color selectedBtnColor, unselectedBtnColor;
        /// <summary>
        /// Kept separately from the transform because Update writes it back every frame.
        /// </summary>
        private float characterScale = 1;

        [Header("Prefabs")]
        public CharacterOptionButton optionButton;
        public CharacterOptionTypeButton optionTypeButton;

        public MaterialOptionButton materialButton;
        [Header("References")]
        public RectTransform optionTypeMenu, optionMenu, materialsMenu;

        public Transform platform;
        public CharacterOptionTypeButton skinBtn;

        private List<CharacterOptionTypeButton> optionTypeButtons = new List<CharacterOptionTypeButton>();
        private List<CharacterOptionButton> optionBtns = new List<CharacterOptionButton>();
        private List<MaterialOptionButton> matBtns = new List<MaterialOptionButton>();
        /// <summary>
        /// The category and option that the option and material rows currently reflect.
        /// currentOption is null when the character has nothing chosen for the category.
        /// </summary>
        private CharacterMeshOptionType currentOptionType;
        private CharacterMeshOption currentOption;
        private bool skinMode = false;
        private PlayerActions playerActions;
        /// <summary>
        /// Stays at -1 until a mouth material is picked. From then on it holds that material index,
        /// and ChooseOption applies it again after each option change.
        /// </summary>
        private int chosenMouth = -1;
        private void Awake()
        {
            playerActions = new PlayerActions();
            playerActions.Gameplay.Enable();

            // Runs before any button is built, so the rows and highlights read options the
            // character has already chosen.
            chara.ChooseFirstOption();
            foreach (KeyValuePair<CharacterMeshOptionType, CharacterMeshOption[]> o in chara.options.options)
            {
                CharacterOptionTypeButton ob = Instantiate(optionTypeButton, optionTypeMenu);
                ob.Set(this, o.Key);
                optionTypeButtons.Add(ob);
            }

            // The screen opens in skin mode with the skin palette showing.
            LoadSkinOptions();
        }
        private void Update()
        {
            Vector2 v = playerActions.Gameplay.SecondaryMovement.ReadValue<Vector2>();
            // Multiplying by deltaTime keeps the turn speed the same at any frame rate. With no
            // input, x is 0 and the platform stays still.
            platform.Rotate(Vector3.down * rotateSpeed * v.x * Time.deltaTime);

            // Writing the scale back every frame keeps the SetSize value even if something else
            // changes localScale.
            chara.transform.localScale = Vector3.one * characterScale;
        }

        public void SetSize(float size)
        {
            characterScale = size;
            chara.transform.localScale = Vector3.one * size;
        }
        void SetOptionBtns()
        {
            // Destroy only takes effect at the end of the frame, so the tracking list is cleared
            // on its own line below.
            foreach (Transform t in optionMenu.transform)
            {
                Destroy(t.gameObject);
            }

            optionBtns.Clear();

            // A category with exactly one option gets no option buttons. A symbolic option only
            // opens its material row, and any other single option is applied at once through
            // ChooseOption.
            if (chara.options.options[currentOptionType].Length == 1)
            {
                CharacterMeshOption ch = chara.options.options[currentOptionType][0];
                if (ch.symbolic)
                {
                    currentOption = ch;
                    SetMatBtns();
                }
                else
                {
                    ChooseOption(ch);
                }
                return;
            }


            foreach (CharacterMeshOption ch in chara.options.options[currentOptionType])
            {
                // Hidden options get no button, so optionBtns can hold fewer entries than the
                // array.
                if (!ch.showInCreator)
                {
                    continue;
                }

                CharacterOptionButton chb = Instantiate(optionButton, optionMenu);
                chb.Set(this, ch);
                // Highlights whichever option the character currently has in this category.
                chb.background.color = ch == chara.GetChosenOption(currentOptionType).meshOption ? selectedBtnColor : unselectedBtnColor;
                optionBtns.Add(chb);
            }
        }
        void SetMatBtns()
        {
            foreach (Transform t in materialsMenu.transform)
            {
                Destroy(t.gameObject);
            }

            matBtns.Clear();

            CharacterMeshOption option = currentOption;

            CreatedCharacter.ChosenOption chosenOption = chara.FindOptionByType(currentOptionType);

            // A symbolic current option stands for the mesh the character actually wears in this
            // slot, so that mesh's materials are listed instead.
            if(currentOption != null && currentOption.symbolic)
            {
                option = chosenOption?.meshOption;
            }

            // The material row is filled only when there are two or more materials; with one or
            // none it stays empty.
            if(option != null && option.materialOptions.Length > 1)
            {
                for (int i = 0; i < option.materialOptions.Length; i++)
                {
                    MaterialOptionButton mb = Instantiate(materialButton, materialsMenu);
                    mb.Set(this, option.materialOptions[i].icon, i);
                    matBtns.Add(mb);

                    // The highlight follows the character's stored material: a chosenMat of 2 with
                    // three materials highlights the third button.
                    if (i == chosenOption.chosenMat)
                    {
                        mb.background.color = selectedBtnColor;
                    }
                    else
                    {
                        mb.background.color = unselectedBtnColor;
                    }
                }
            }
        }

        /// <summary>
        /// Switches to skin mode. It highlights the skin button, unhighlights every category
        /// button, empties the option row and fills the material row from skinMaterialOptions.
        /// </summary>
        public void LoadSkinOptions()
        {
            matBtns.Clear();
            skinBtn.image.color = selectedBtnColor;
            foreach (CharacterOptionTypeButton btn in optionTypeButtons)
            {
                btn.image.color = unselectedBtnColor;
            }

            skinMode = true;
            foreach (Transform t in optionMenu.transform)
            {
                Destroy(t.gameObject);
            }

            foreach (Transform t in materialsMenu.transform)
            {
                Destroy(t.gameObject);
            }

            // Each button keeps its index in the full array, even when hidden entries before it
            // are skipped. ApplySkin therefore receives the array index and not the button's
            // position.
            for (int i = 0; i < chara.options.skinMaterialOptions.Length; i++)
            {
                if(!chara.options.skinMaterialOptions[i].showInCreator)
                {
                    continue;
                }
                MaterialOptionButton mb = Instantiate(materialButton, materialsMenu);
                mb.Set(this, chara.options.skinMaterialOptions[i].icon, i);
                matBtns.Add(mb);
                if (i == chara.GetSkin())
                {
                    mb.background.color = selectedBtnColor;
                }
                else
                {
                    mb.background.color = unselectedBtnColor;
                }
            }

        }

        /// <summary>
        /// Leaves skin mode and rebuilds both rows for the category. SetOptionBtns may itself call
        /// ChooseOption when the category has only one option.
        /// </summary>
        public void ChooseOptionType(CharacterMeshOptionType type)
        {
            skinBtn.image.color = unselectedBtnColor;
            foreach (CharacterOptionTypeButton btn in optionTypeButtons)
            {
                btn.image.color = type == btn.optionType ? selectedBtnColor : unselectedBtnColor;
            }

            skinMode = false;

            currentOptionType = type;

            // Null when the character has no option of this category. SetMatBtns then builds no
            // material buttons.
            currentOption = chara.FindOptionByType(currentOptionType)?.meshOption;

            SetOptionBtns();
            SetMatBtns();
        }

        /// <summary>
        /// The character is updated before SetMatBtns runs, so the material row shows the new
        /// option's materials.
        /// </summary>
        public void ChooseOption(CharacterMeshOption option)
        {
            foreach (CharacterOptionButton b in optionBtns)
            {
                b.background.color = option == b.option ? selectedBtnColor : unselectedBtnColor;
            }

            currentOption = option;

            chara.ChooseOption(currentOptionType, option);

            SetMatBtns();

            // Choosing hair also calls FixHairCutoff on the character.
            if (option.optionType == CharacterMeshOptionType.Hair)
            {
                chara.FixHairCutoff();
            }

            // Applies the remembered mouth material again after every option change.
            if(chosenMouth >= 0)
            {
                chara.ForceMouthMat(chosenMouth);
            }
        }

        public void ChooseMaterial(int matIndex)
        {
            if (skinMode)
            {
                chara.ApplySkin(matIndex);
            }
            else
            {
                chara.ApplyMat(currentOption, matIndex);
            }

            // Buttons are matched by their stored matIndex and not by their list position, which
            // keeps skin highlights right when hidden skins were skipped.
            for (int i = 0; i < matBtns.Count; i++)
            {
                matBtns[i].background.color = matBtns[i].matIndex == matIndex ? selectedBtnColor : unselectedBtnColor;
            }

            // A material index is remembered for the mouth only outside skin mode, and only while
            // a mouth option is current.
            if(!skinMode && currentOption != null && currentOption.optionType == CharacterMeshOptionType.Mouth)
            {
                chosenMouth = matIndex;
            }
        }

        public void StartGame()
        {
            // Stored in a static on GameManager before the scene transition starts.
            GameManager.chosenCharacterOptions = chara.GetChosenOptions();
            GameManager.StartSceneTransition("introText2", "");
        }
        /// <summary>
        /// Builds an in-memory profile named "NEWCHARA" from the current choices.
        /// </summary>
        public void SaveChara()
        {
            CharacterProfile profile = ScriptableObject.CreateInstance<CharacterProfile>();
            profile.chosenOptions = chara.GetChosenOptions();
            profile.charaName = "NEWCHARA";
        }
    }

}
