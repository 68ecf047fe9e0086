/*
 * Keeps the object facing away from the main camera during a start delay. After that it loops
 * forever, tweening through rotation offsets applied on top of that facing, one every shiftTime.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RotateJiggle : MonoBehaviour
{
    public Vector3[] rotations;

    public float startDelay = 2;
    public float shiftTime = 2;

    private void Start()
    {
        // Looking at a point mirrored past the camera points the forward axis away from the
        // camera.
        transform.LookAt(transform.position + (transform.position - Camera.main.transform.position));
        StartCoroutine(DoRotation());
    }
        

    IEnumerator DoRotation()
    {
        for (float time = 0; time < startDelay; time+= Time.deltaTime)
        {
            yield return null;
            transform.LookAt(transform.position + (transform.position - Camera.main.transform.position));
        }
        // With no offsets, the coroutine ends after the delay and the facing stops updating.
        while (rotations.Length > 0)
        { 
            foreach (Vector3 v in rotations)
            {
                var target = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Vector3.up);
                transform.DORotateQuaternion(target * Quaternion.Euler(v), shiftTime).SetEase(Ease.InOutCubic);
                // Waiting for the tween's duration chains the tweens; the facing is sampled only
                // when each tween starts.
                yield return new WaitForSeconds(shiftTime);
            }
        }
    }
}
