/*
 * Invokes a configurable event when the object starts, optionally deferred by one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AutoStart : MonoBehaviour
{
    public bool waitAFrame = true;
    public UnityEvent startEvent;

    void Start()
    {
        StartCoroutine(DelayedStart());
    }

    IEnumerator DelayedStart()
    {
        // Yielding null resumes the coroutine on the next frame.
        if (waitAFrame)
            yield return null;
        startEvent.Invoke();
    }
}
