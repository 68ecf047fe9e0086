/*
 * Plays the death and respawn sequence by driving a named full-screen render pass material and
 * moving the camera. DoEffects copies the line renderer's points into linePos, turns the pass on,
 * shrinks its "_Size" value over 2.5 seconds, and runs KeepCentered alongside so the camera and
 * "_Center" follow the dead character. Each later step starts from the OnComplete of the tween
 * before it: CenterDot, BackUp, BackUpPhase2 and FinishBackUp, which calls Respawn. StartReopen,
 * which is public, starts a second chain through Reopen and FinishReopen that grows the effect and
 * turns it off. Every step after DoEffects reads linePos, so DoEffects must run first.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;


namespace LORMEZA
{
    public class DeathTimeline : MonoBehaviour
    {
        public LineRenderer lr;
        public Camera cam;
        [SerializeField] UniversalRendererData rendererData;
        [SerializeField] string deathFeatureName;
        /// <summary>
        /// Filled in DoEffects and read at indices 1, 2 and 3 by the later steps, so the line
        /// renderer needs at least four points.
        /// </summary>
        Vector3[] linePos;

        public void DoEffects(Chara deadChara)
        {
            linePos = new Vector3[lr.positionCount];
            lr.GetPositions(linePos);

            // FirstOrDefault gives null when no feature has this name, and then nothing starts.
            // Each step repeats this lookup instead of keeping the result.
            ScriptableRendererFeature feature = rendererData.rendererFeatures.Where(f => f.name == deathFeatureName).FirstOrDefault();

            float height = 2f * cam.orthographicSize;
            float width = height * cam.aspect;

            if (feature != null)
            {
                FullScreenPassRendererFeature pass = feature as FullScreenPassRendererFeature;
                Material mat = pass.passMaterial;

                // Every run starts from 2, whatever value the last run left (Reopen ends at 1.5).
                mat.SetFloat("_Size", 2);
                feature.SetActive(true);

                // The 2.5-second duration matches the KeepCentered loop, so the camera follows the
                // character for the whole shrink.
                DOTween.To(() => mat.GetFloat("_Size"), x => mat.SetFloat("_Size", x), 0.01f, 2.5f)
                    .OnComplete(CenterDot);

                StartCoroutine(KeepCentered(deadChara));
            }

        }

        IEnumerator KeepCentered(Chara deadChara)
        {
            ScriptableRendererFeature feature = rendererData.rendererFeatures.Where(f => f.name == deathFeatureName).FirstOrDefault();

            // Orthographic size is half the view height, so size 5 at a 16:9 aspect gives a view
            // 10 by about 17.78 world units.
            float height = 2f * cam.orthographicSize;
            float width = height * cam.aspect;

            if (feature != null)
            {
                FullScreenPassRendererFeature pass = feature as FullScreenPassRendererFeature;
                Material mat = pass.passMaterial;

                float time = 0;
                while (time < 2.5f)
                {
                    // Viewport coordinates run from 0 to 1, so subtracting 0.5 gives the distance
                    // from screen centre. With the view above and a hip at (0.75, 0.5), the offset
                    // is about (4.44, 0).
                    Vector3 charViewPos = GameManager.instance.cineBrain.OutputCamera.WorldToViewportPoint(deadChara.hip.position);
                    Vector3 offset = new Vector3((width * (charViewPos.x - 0.5f)), (height * (charViewPos.y - 0.5f)), 0);
                    // The camera is placed relative to linePos[3] each frame, not from its last
                    // position, so the offset does not add up over frames.
                    cam.transform.localPosition = new Vector3(linePos[3].x, linePos[3].y, cam.transform.localPosition.z) - offset;
                    mat.SetVector("_Center", charViewPos);
                    yield return null;
                    // Time is added after the yield, so the loop runs until the frame times add up
                    // to 2.5 seconds.
                    time += Time.deltaTime;
                }
                
            }
        }

        void CenterDot()
        {
            ScriptableRendererFeature feature = rendererData.rendererFeatures.Where(f => f.name == deathFeatureName).FirstOrDefault();

            if (feature != null)
            {
                FullScreenPassRendererFeature pass = feature as FullScreenPassRendererFeature;
                Material mat = pass.passMaterial;
                // The dot and the camera both return to centre over the same 0.25 seconds, so the
                // dot stays on the spot the camera is moving to.
                Vector2 desiredCenter = new Vector2(0.5f, 0.5f);
                Vector3 desiredCamPos = new Vector3(linePos[3].x, linePos[3].y, cam.transform.localPosition.z);
                cam.transform.DOLocalMove(desiredCamPos, 0.25f);
                DOTween.To(() => (Vector2)mat.GetVector("_Center"), x => mat.SetVector("_Center", x), desiredCenter, 0.25f)
                    .OnComplete(BackUp);
            }
        }

        void BackUp()
        {
            // The camera goes from linePos[3] to linePos[2] with InSine and then to linePos[1]
            // with OutSine. The two one-second halves together speed up and then slow down.
            GameManager.instance.musicPlayer.ReverseTime();
            Vector3 desiredCamPos = new Vector3(linePos[2].x, linePos[2].y, cam.transform.localPosition.z);
            cam.transform.DOLocalMove(desiredCamPos, 1f)
                .SetEase(Ease.InSine)
                .OnComplete(BackUpPhase2);
        }

        void BackUpPhase2()
        {
            Vector3 desiredCamPos = new Vector3(linePos[1].x, linePos[1].y, cam.transform.localPosition.z);
            cam.transform.DOLocalMove(desiredCamPos, 1f)
                .SetEase(Ease.OutSine)
                .OnComplete(FinishBackUp);
        }

        void FinishBackUp()
        {
            // The chain stops here. It carries on only when StartReopen is called.
            GameManager.instance.Respawn();
        }

        public void StartReopen()
        {
            // Works like KeepCentered, but it aims at the player's position from linePos[1]. It
            // turns the feature back on in case it was switched off between the two chains.
            GameManager.instance.musicPlayer.StartTime();
            ScriptableRendererFeature feature = rendererData.rendererFeatures.Where(f => f.name == deathFeatureName).FirstOrDefault();

            float height = 2f * cam.orthographicSize;
            float width = height * cam.aspect;

            if (feature != null)
            {
                FullScreenPassRendererFeature pass = feature as FullScreenPassRendererFeature;
                Material mat = pass.passMaterial;

                feature.SetActive(true);
                Vector2 charPos = GameManager.instance.cineBrain.OutputCamera.WorldToViewportPoint(GameManager.instance.playerInst.transform.position);
                Vector3 offset = new Vector3((width * (charPos.x - 0.5f)), (height * (charPos.y - 0.5f)), 0);
                Vector3 desiredCamPos = new Vector3(linePos[1].x, linePos[1].y, cam.transform.localPosition.z) - offset;

                cam.transform.DOLocalMove(desiredCamPos, 0.25f);
                DOTween.To(() => (Vector2)mat.GetVector("_Center"), x => mat.SetVector("_Center", x), charPos, 0.25f)
                    .OnComplete(Reopen);
            }
        }

        void Reopen()
        {
            ScriptableRendererFeature feature = rendererData.rendererFeatures.Where(f => f.name == deathFeatureName).FirstOrDefault();


            if (feature != null)
            {
                FullScreenPassRendererFeature pass = feature as FullScreenPassRendererFeature;
                Material mat = pass.passMaterial;
                // Tweens from the current value, which is 0.01 after the shrink, up to 1.5.
                DOTween.To(() => mat.GetFloat("_Size"), x => mat.SetFloat("_Size", x), 1.5f, 0.8f)
                    .OnComplete(FinishReopen);
            }
        }

        void FinishReopen()
        {
            ScriptableRendererFeature feature = rendererData.rendererFeatures.Where(f => f.name == deathFeatureName).FirstOrDefault();

            if (feature != null)
            {
                feature.SetActive(false);
                gameObject.SetActive(false);
            }

            // The HUD is turned on even when the feature isn't found.
            GameManager.instance.ui.hud.gameObject.SetActive(true);

        }

        private void OnDestroy()
        {
            // Turns the pass off so it doesn't stay on in the renderer data if this object is
            // destroyed partway through the sequence.
            ScriptableRendererFeature feature = rendererData.rendererFeatures.Where(f => f.name == deathFeatureName).FirstOrDefault();

            if (feature != null)
            {
                feature.SetActive(false);
            }
        }
    }
}
