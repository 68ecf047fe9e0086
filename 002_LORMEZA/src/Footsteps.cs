/*
 * Plays a footstep sound whenever a foot crosses downward through a fixed height relative to this
 * object. The clip is picked by the tag of a collider found beneath the character, and a Burst
 * event fires on the lower foot effect.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;

public class Footsteps : MonoBehaviour
{
    public Transform[] feet;
    public GenericDictionary<string, AudioClip> clips = new GenericDictionary<string, AudioClip>();
    /// <summary>
    /// This is the height above this object's origin that counts as a step when a foot crosses it
    /// going down.
    /// </summary>
    float stepPos = .2f;
    AudioSource aud;
    /// <summary>
    /// Stores each foot's relative height from the previous frame, indexed like feet.
    /// </summary>
    float[] lastYs;

    public VisualEffect leftFootEffect;
    public VisualEffect rightFootEffect;

    // Start is called before the first frame update
    void Start()
    {
        aud = GetComponent<AudioSource>();
        lastYs = new float[feet.Length];
        for (int i = 0; i < lastYs.Length; i++)
            lastYs[i] = feet[i].position.y - transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < feet.Length; i++)
        {
            var foot = feet[i];
            float footPos = foot.position.y - transform.position.y;
            // A step fires only on the frame a foot drops from above 0.2 to at or below it (for
            // example 0.25 to 0.18), so a foot resting low doesn't retrigger.
            if (footPos <= stepPos && lastYs[i] > stepPos)
            {
                AudioClip audClip;
                // Probes a small sphere 0.3 below the object's origin, not under the foot. Only
                // the first collider's tag is used, and the first clip in clips is the fallback.
                var cols = Physics.OverlapSphere(transform.position + Vector3.down * .3f, .1f);
                if (cols.Length != 0)
                {
                    var col = cols[0];
                    if (clips.ContainsKey(col.tag))
                        audClip = clips[col.tag];
                    else
                        audClip = clips.First().Value;
                }
                else
                    audClip = clips.First().Value;

                if (audClip != aud.clip)
                    aud.clip = audClip;
                // Restarts from the beginning, so a quick step cuts off the previous sound.
                aud.time = 0;
                aud.Play();

                // The burst goes to whichever foot effect is lower, not to the foot that triggered
                // the step.
                if (leftFootEffect != null && rightFootEffect != null)
                    (leftFootEffect.transform.position.y < rightFootEffect.transform.position.y ? leftFootEffect : rightFootEffect).SendEvent("Burst");
            }
            lastYs[i] = footPos;
        }

    }
}
