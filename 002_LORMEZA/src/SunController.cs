/*
 * Tweens the directional light's intensity and this object's rotation to a preset. The game
 * manager is flagged as busy with a special action for the transition time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using LORMEZA;

public class SunController : MonoBehaviour
{
    public Light dirLight;
    public SunState[] sunStates;

    public void ToState(int index)
    {
        // The index must be a valid position in sunStates.
        SunState state = sunStates[index];
        StartCoroutine(ToStateCoroutine(state));
    }

    IEnumerator ToStateCoroutine(SunState state)
    {
        GameManager.instance.doingSpecialAction = true;
        dirLight.DOIntensity(state.intensity ,state.transitionTime);
        transform.DORotate(state.rotation, state.transitionTime);
        yield return new WaitForSeconds(state.transitionTime);
        GameManager.instance.doingSpecialAction = false;
    }
}
