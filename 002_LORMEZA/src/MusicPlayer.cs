using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Febucci.UI;
using Febucci.UI.Core;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Crossfades between two audio sources. The source being faded out is chosen by usingSource2, and
/// it flips when a swap finishes or is cancelled partway.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
    public float transitionTime = 2f;

    public float muffledCutoff = 1000f;
    public float unmuffledCutoff = 22000f;

    public AudioMixer mixer;

    public AudioSource source1;
    public AudioSource source2;

    public AudioLowPassFilter filter;
    public AudioDistortionFilter distortion;

    private AudioSource oldSource
    {
        get
        {
            return usingSource2 ? source2 : source1;
        }
    }
    private AudioSource newSource
    {
        get
        {
            return usingSource2 ? source1 : source2;
        }
    }

    /// <summary>
    /// Runs from 0 to 1 across a crossfade, and 1 means no swap is running. An interrupted swap
    /// resumes from the mirrored point, so the volumes carry on without a jump.
    /// </summary>
    public float swapProgress = 1f;

    public bool usingSource2 = false;

    Coroutine musicTransition = null;

    public void LoadMusic(AudioClip newClip, bool muffled = false, float transitionTime = -1f)
    {
        var cutoff = muffled ? muffledCutoff : unmuffledCutoff;
        // The cutoff tween runs even when the clip stays the same. This lets a track be muffled or
        // unmuffled without restarting it.
        DOTween.To(() => filter.cutoffFrequency, x => filter.cutoffFrequency = x, cutoff, transitionTime < 0 ? this.transitionTime : transitionTime).SetEase(muffled ? Ease.OutCubic : Ease.InCubic);
        
        // A null clip only fades out when something is playing. Loading the clip that is already
        // playing does nothing but the filter tween.
        if (newClip == null && oldSource.clip != null)
        {
            CancelSwap();
            musicTransition = StartCoroutine(SwapAudio(null, muffled, transitionTime));
        }

        if (newClip != null && newClip != oldSource.clip)
        {
            CancelSwap();
            musicTransition = StartCoroutine(SwapAudio(newClip, muffled, transitionTime));
        }
    }

    void CancelSwap()
    {
        if (musicTransition != null)
        {
            StopCoroutine(musicTransition);
        }

        // Mirrors the progress for a reversed fade. Example: cancelled at 0.3 of the way, the next
        // swap starts at 0.7.
        swapProgress = 1f - swapProgress;
        
        // After a completed swap the progress is 1, so this gives 0. In that case the roles stay
        // as they are. Any other value means the fade was halfway, so the sources trade roles.
        if (swapProgress != 0)
        {
            usingSource2 = !usingSource2;
        }
    }

    public void ReverseTime()
    {
        // SetUpdate(true) runs the tween on unscaled time, so it still moves while the game's time
        // scale is 0.
        DOTween.To(() => oldSource.pitch, x => oldSource.pitch = x, -1f, 0.4f).SetUpdate(true);
        DOTween.To(() => newSource.pitch, x => newSource.pitch = x, -1f, 0.4f).SetUpdate(true);
    }

    public void StopTime()
    {
        DOTween.To(() => oldSource.pitch, x => oldSource.pitch = x, 0f, 0.4f).SetUpdate(true);
        DOTween.To(() => newSource.pitch, x => newSource.pitch = x, 0f, 0.4f).SetUpdate(true);
    }

    public void StartTime()
    {
        DOTween.To(() => oldSource.pitch, x => oldSource.pitch = x, 1f, 0.4f).SetUpdate(true);
        DOTween.To(() => newSource.pitch, x => newSource.pitch = x, 1f, 0.4f).SetUpdate(true);
    }

    public void Distort(float pitch, float time)
    {
        StartCoroutine(DistortOverTime(pitch, time));
    }

    IEnumerator DistortOverTime(float pitch, float time)
    {
        // Tweens the exposed mixer parameter named "Pitch". After the wait it returns to 1 over
        // the same duration, so the whole effect lasts twice the given time.
        mixer.DOSetFloat("Pitch", pitch, time);
        yield return new WaitForSeconds(time);
        mixer.DOSetFloat("Pitch", 1f, time);
    }

    IEnumerator SwapAudio(AudioClip newClip, bool muffled, float transition)
    {
        // A negative transition means the inspector's transitionTime is used.
        float trueTransitionTime = transition < 0 ? transitionTime : transition;

        // the new source is the one that we fade into, so this becomes the new clip
        // this value doesn't matter in the lowpass filter coroutine, so don't worry about it being set before then
        newSource.clip = newClip;

        // if the setting the clip to null above would have stopped the playing song, continue playing it at the transition timestamp
        if (newSource.isPlaying == false)
            newSource.Play();
        
        // actually lerp between the audio sources' volumes
        for (float time = trueTransitionTime * swapProgress; time < trueTransitionTime; time += Time.deltaTime)
        {
            swapProgress = time / trueTransitionTime;
            oldSource.volume = 1f - swapProgress;
            newSource.volume = swapProgress;
            yield return null;
        }

        newSource.volume = 1f;

        // The track that faded in plays on; only a stopped source is started again.
        if (newSource.isPlaying == false)
            newSource.Play();
        swapProgress = 1f;
        oldSource.volume = 0f;
        newSource.volume = 1f;

        // finally, swap the used version of the sources
        usingSource2 = !usingSource2;
    }
}
