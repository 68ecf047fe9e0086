/*
 * Drives a creature with two independent looping coroutines: one alternates a DOTween spin with an
 * idle pause, the other fires a random arm attack trigger every second.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class Pentapus : MonoBehaviour
{
    public float spinAmount = 2080f;
    public float spinTime = 4f;
    public float idleTime = 2f;

    private Animator anim;

    void Start() {
        anim = GetComponent<Animator>();
        StartCoroutine(DoActions());
        StartCoroutine(DoAttacks());
    }

    IEnumerator DoActions() {
        while (true) {
            yield return Spin();
            yield return Idle();
        }
    }

    IEnumerator Spin() {
        anim.SetBool("spin", true);
        // FastBeyond360 makes the tween turn the full amount, 2080 degrees by default or several
        // whole turns, rather than the shortest path.
        transform.DORotate(transform.rotation.eulerAngles + Vector3.up * spinAmount, spinTime, RotateMode.FastBeyond360)
            .SetEase(Ease.InOutCubic);
        yield return new WaitForSeconds(spinTime);
        anim.SetBool("spin", false);
    }

    IEnumerator Idle() {
        yield return new WaitForSeconds(idleTime);
    }

    IEnumerator DoAttacks() {
        while (true) {
            yield return new WaitForSeconds(1);
            // The upper bound is exclusive for ints, so the triggers are arm1 to arm5.
            int i = Random.Range(1, 6);
            anim.SetTrigger("arm" + i);
        }
    }
}
