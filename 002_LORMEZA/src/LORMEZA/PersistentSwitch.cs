/*
 * Base for objects whose state follows a boolean dialogue variable. Start registers with
 * GameManager and applies the stored value with sceneLoad true; TrySwitch then calls SetToSwitched
 * or SetToUnswitched, which subclasses use to jump instantly on load or animate otherwise.
 * ChangeState and ToggleState write the variable through GameManager.SetBool.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace LORMEZA
{
    public abstract class PersistentSwitch : MonoBehaviour
    {
        public string switchVariable;
        public bool local;

        /// <summary>
        /// Tracks the last applied state so repeated TrySwitch calls act only on a change.
        /// </summary>
        private bool activated;

        public abstract void SetToSwitched(bool sceneLoad);

        public virtual void SetToUnswitched(bool sceneLoad) {
        }

        protected void Start() {
            GameManager.instance.RegisterSwitch(this);
            TrySwitch(true);
        }

        public void TrySwitch(bool sceneLoad) {
            if (TrueVarName() != "") {
                string trueVariableName = TrueVarName();
                bool exists = GameManager.instance.dialogueRunner.VariableStorage.TryGetValue(trueVariableName, out bool variableState);
                if (exists && variableState) {
                    if (!activated) {
                        activated = true;
                        SetToSwitched(sceneLoad);
                    }
                } else {
                    // On scene load the unswitched handler runs even if nothing changed, so the
                    // off state is applied to freshly loaded objects.
                    if (activated || sceneLoad) {
                        activated = false;
                        SetToUnswitched(sceneLoad);
                    }
                }
            }
        }

        public void ChangeState(bool state) {
            string switchName = TrueVarName();
            GameManager.instance.SetBool(switchName, state);
        }

        public void ToggleState() {
            string switchName = TrueVarName();
            if (GameManager.instance.dialogueRunner.VariableStorage.TryGetValue(switchName, out bool state)) {
                GameManager.instance.SetBool(switchName, !state);
            } else {
                GameManager.instance.SetBool(switchName, true);
            }
        }

        public string TrueVarName() {
            if (local) {
                string tempSwitchVar = switchVariable.StartsWith('$') ? switchVariable.Substring(1) : switchVariable;

                // Local names are scoped by scene build index: "door" or "$door" in scene 3
                // becomes "$sc3_door".
                tempSwitchVar = $"$sc{SceneManager.GetActiveScene().buildIndex}_{tempSwitchVar}";

                return tempSwitchVar;
            } else {
                if (!switchVariable.StartsWith('$')) {
                    return "$" + switchVariable;
                } else {
                    return switchVariable;
                }
            }
        }
    }
}
