/*
 * A one-shot persistent switch that flips when any collider enters its trigger.
 */
using LORMEZA;
using UnityEngine;
using UnityEngine.Events;

public class AnyProximityTrigger : PersistentSwitch
{
    public UnityEvent onTrigger;
    public UnityEvent alreadyTriggered;

    public override void SetToSwitched(bool sceneLoad)
    {
        // On scene load it replays the already-triggered response instead of the first-time one,
        // then hides itself either way.
        if (sceneLoad)
            alreadyTriggered.Invoke();
        else
            onTrigger.Invoke();
        gameObject.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        ChangeState(true);
    }

}
