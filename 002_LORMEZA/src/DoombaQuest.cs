/*
 * Tweens a camera's orthographic size and position to goal values over one second, and sets the
 * virtual camera's priority to 10.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;

public class DoombaQuest : MonoBehaviour
{
    public Camera cam;
    public float goalOrthoSize = 1;
    public Vector3 goalPos;
    public CinemachineVirtualCamera mainCam;

    public void ZoomCamera()
   {
        cam.DOOrthoSize(goalOrthoSize, 1);
        cam.transform.DOMove(goalPos, 1);
        mainCam.Priority = 10;
    }
}
