/*
 * Persistent switch that exposes the switched and unswitched handlers as UnityEvents, with an
 * option to reset its variable to false at Start.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

namespace LORMEZA
{
    public class VariableSwitch : PersistentSwitch
    {
        public UnityEvent onSwitched;
        public UnityEvent offSwitched;

        public bool resetOnStart;

        public void Start() {
            base.Start();

            if (resetOnStart) {
                // Runs after base.Start has already applied the stored value.
                ChangeState(false);
            }
        }

        public override void SetToSwitched(bool sceneLoad) {
            onSwitched.Invoke();
        }

        public override void SetToUnswitched(bool sceneLoad) {
            base.SetToUnswitched(sceneLoad);
            offSwitched.Invoke();
        }
    }
}
