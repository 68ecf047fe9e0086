/*
 * Applies per-scene settings to the shared GameManager. Awake sets depth of field on the main
 * post-process profile; Start registers the scene, sets the camera confiner, pitch and framing
 * distance, then invokes onEnterScene one frame later. Helper methods let UnityEvents remove a
 * party member or set a flag, and SpecialAction pairs a name with an event.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using LORMEZA;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace LORMEZA
{
    public class SpecialSceneStuff : MonoBehaviour
    {
        public float cameraAngle = 50;
        public float cameraDistance = 17;
        public string guid = "";
        public UnityEvent onLose;
        public UnityEvent onEnterScene;
        public UnityEvent onExitScene;
        public Collider cameraBoundaries;
        public MusicTrack music;
        public bool muffleAudio;
        public bool disableHUD;
        public bool disableDepthOfField;
        public MenuClaw menuClaw;
        public SpecialAction[] specialActions;

        private void Awake()
        {
            if (GameManager.instance.mainPostProcess != null && GameManager.instance.mainPostProcess.profile.TryGet(out DepthOfField depthOfField))
            {
                depthOfField.active = !disableDepthOfField;
                // Focus distance is set to cameraDistance, the same value Start gives the framing
                // transposer.
                depthOfField.focusDistance.Override(cameraDistance);
            }
        }
        private void Start()
        {
            GameManager.instance.RegisterScene(this);

            if (cameraBoundaries != null)
            {
                GameManager.instance.mainVirtualCam.GetComponent<CinemachineConfiner>().m_BoundingVolume = cameraBoundaries;
            }

            // Only the pitch is set; yaw and roll are zero.
            GameManager.instance.mainVirtualCam.transform.rotation = Quaternion.Euler(cameraAngle, 0, 0);

            var cinemachineBase = GameManager.instance.mainVirtualCam.GetCinemachineComponent(CinemachineCore.Stage.Body);

            // The distance applies only when the Body stage is a CinemachineFramingTransposer;
            // other body types keep their own settings.
            if (cinemachineBase is CinemachineFramingTransposer framingTransposer)
            {
                framingTransposer.m_CameraDistance = cameraDistance;
            }

            StartCoroutine(EnterSceneActions());
        }

        IEnumerator EnterSceneActions()
        {
            // Waiting one frame lets other objects' Start run before onEnterScene listeners fire.
            yield return null;
            onEnterScene.Invoke();
        }

        public void RemoveFromParty(CharacterProfile chara)
        {
            GameManager.LeaveParty(chara.charaName);
        }

        public void SetFlag(string flagName)
        {
            // Flags are only ever set true here; nothing in this class clears them.
            GameManager.instance.SetBool(flagName, true);
        }
    }

    [System.Serializable]
    public class SpecialAction
    {
        public string name;
        public UnityEvent actionEvent;
    }
}
