/*
 * Moves a fish sprite forward along a curving path, fades it in, and after its lifetime fades it
 * out and destroys it. A catch cancels both coroutines, fades the sprite back to white and moves
 * the fish onto a bobber to circle it. The caught flag stops the free movement in Update and
 * blocks the timed destroy.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
public class Fish : MonoBehaviour
{
    public float lifetime = 5f;
    public float fadeInTime = 1f;
    public float circleTime = 2f;
    public float circleSpeed = 360f;
    public float extents = 1f;

    public float speed;
    public float angleVel;

    /// <summary>
    /// Not serialized because the spawner assigns it at spawn time from elapsed play time.
    /// </summary>
    [System.NonSerialized]
    public FishSize size;

    bool caught = false;

    void Awake()
    {
        StartCoroutine(FadeIn());
        StartCoroutine(DestroyAfterTime(lifetime));
    }

    void Update()
    {
        if (!caught)
        {
            // Turning by angleVel and then moving along local right makes a fish with non-zero
            // angleVel swim in an arc.
            transform.Rotate(Vector3.forward * angleVel * Time.deltaTime, Space.Self);
            transform.Translate(Vector3.right * speed * Time.deltaTime, Space.Self);

        }
    }

    IEnumerator FadeIn()
    {
        var rend = GetComponent<SpriteRenderer>();
        rend.color = Color.clear;
        rend.DOColor(Color.white, fadeInTime);
        yield return new WaitForSeconds(fadeInTime);
        rend.color = Color.white;
    }

    IEnumerator DestroyAfterTime(float destroyTime)
    {
        // Waits lifetime minus fade time so the fade-out ends at the lifetime; with the defaults 5
        // and 1 the fade starts at 4 seconds and the object is destroyed at 5.
        yield return new WaitForSeconds(destroyTime - fadeInTime);
        if (!caught)
        {
            var sprRend = GetComponent<SpriteRenderer>();
            sprRend.DOColor(Color.clear, fadeInTime);
            
            yield return new WaitForSeconds(fadeInTime);
            Destroy(gameObject);
        }
    }


    public void CircleBobbler(Transform bobber)
    {
        // Stops the fade and the timed destroy, so a caught fish stays alive and fades back in.
        StopAllCoroutines();
        var rend = GetComponent<SpriteRenderer>();
        // Kills the running color tween on the renderer so a fade-out already in progress does not
        // fight the fade back to white.
        DOTween.Kill(rend);
        rend.DOColor(Color.white, fadeInTime);
        StartCoroutine(CircleBobberCoroutine(bobber));
    }

    IEnumerator CircleBobberCoroutine(Transform bobber)
    {
        caught = true;
        
        // find offset from transform
        Vector3 center = transform.position + this.transform.right * extents * transform.lossyScale.x;

        // move to bobber with that offset
        Vector3 bobberOffset = bobber.transform.position - center;
        // Shifting by this offset puts that point on the bobber, so the fish sits at the edge of
        // the circle it then turns around.
        transform.position += bobberOffset;

        // Runs for circleTime seconds of frame time, rotating circleSpeed degrees per second
        // around the bobber's up axis.
        for (float time = 0; time < circleTime; time += Time.deltaTime)
        {
            transform.RotateAround(bobber.transform.position, Vector3.up, circleSpeed * Time.deltaTime);

            yield return null;
        }
    }
}
