/*
 * Records avatar poses and replays them in time with a video and a lip-sync animation. Speak
 * restarts the video and lip sync and clears the record. Each later DoAnim crossfades to a state
 * and logs it with the current fixed-step count. Repeat restarts playback and replays the logged
 * poses when the count reaches their logged values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class VoiceStudioControls : MonoBehaviour
{
    public class PoseTime {
        public string pose;
        public float time;
    }
    List<PoseTime> recordedPoses = new List<PoseTime>();
    /// <summary>
    /// Counts FixedUpdate steps, not rendered frames, so pose timing follows the fixed timestep.
    /// </summary>
    private int frame;
    public Animator avatarAnim;
    public LipSyncAnimatorCutout lipSyncAnim;
    public LipSyncerCutout lipSyncerCutout;
    public VideoPlayer videoPlayer;
    private void FixedUpdate() {
        frame += 1;
    }
    public void DoAnim(String state) {
        PoseTime pt = new PoseTime();
        pt.pose = state;
        pt.time = frame;
        recordedPoses.Add(pt);
        avatarAnim.CrossFade(state, 0.15f);
    }

    public void Speak() {
        frame = 0;
        recordedPoses.Clear();
        videoPlayer.time = 0;
        videoPlayer.Play();
        lipSyncAnim.PlayAnimation(lipSyncerCutout.sourceAudio.name, lipSyncerCutout.sourceAudio.name + " - Mouth Shapes");
    }

    public void Repeat() {
        StartCoroutine(RepeatCoroutine());
    }

    private IEnumerator RepeatCoroutine() {
        lipSyncAnim.PlayAnimation(lipSyncerCutout.sourceAudio.name, lipSyncerCutout.sourceAudio.name + " - Mouth Shapes");
        int nextPose = 0;
        videoPlayer.time = 0;
        videoPlayer.Play();
        frame = 0;
        while (nextPose < recordedPoses.Count) {
            // This check runs once per rendered frame, so two poses logged at the same step fire
            // on consecutive frames.
            if (frame >= recordedPoses[nextPose].time) {
                avatarAnim.CrossFade(recordedPoses[nextPose].pose, 0.15f);
                nextPose += 1;
            }
            yield return null;
        }
    }
}
